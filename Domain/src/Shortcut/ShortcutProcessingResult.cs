/*
 * Extends the status result with shortcut data, credentials and account flags; here success
 * depends only on whether ShortcutData and Credentials are both non-null.
 */
using System;
using Domain.Common;

namespace Domain.Shortcut;

public record ShortcutProcessingResult : Result<ShortcutProcessingStatus>
{
    public ShortcutData? ShortcutData { get; set; }
    public Credentials? Credentials { get; set; }
    public bool IsAzureAdEnabled { get; set; }
    public bool IsMfaEnabled { get; set; }
    public Guid UserId { get; set; }

    public override bool IsSuccess => ShortcutData != null && Credentials != null;
}

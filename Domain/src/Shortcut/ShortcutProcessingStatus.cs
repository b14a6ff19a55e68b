/*
 * The final states in which a shortcut's processing can end.
 */
namespace Domain.Shortcut;

public enum ShortcutProcessingStatus
{
    Success,
    Failed,
    Warning,
    Expired,
    Blocked,
    Canceled
}

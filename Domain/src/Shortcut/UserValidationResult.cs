/*
 * Carries the outcome of validating a user, with flags for validity, trusted-device and MFA state.
 * Being a record, it compares by property values.
 */
using System;
using Common.Enums;

namespace Domain.Shortcut;

/// <summary>
/// The parameterless constructor leaves every member at its default: false, 0, Guid.Empty and the
/// enum's zero value.
/// </summary>
public record UserValidationResult
{
    public DomainOrigin DomainOrigin { get; set; }
    public bool IsValidUser { get; set; }
    public bool CanHaveTrustedDevice { get; set; }
    public bool IsMfaEnabled { get; set; }
    public bool IsMfaSetup { get; set; }
    public int TrustedDeviceExpirationPeriod { get; set; }
    public Guid UserId { get; set; }

    public UserValidationResult()
    {
        
    }

    /// <summary>
    /// trustedDeviceExpirationPeriod comes fourth, ahead of the two MFA flags, unlike the property
    /// order. Positional callers must follow this order.
    /// </summary>
    public UserValidationResult(
        DomainOrigin domainOrigin, 
        bool isValiduser,
        bool canHaveTrustedDevice,
        int trustedDeviceExpirationPeriod,
        bool isMfaEnabled,
        bool isMfaSetup,
        Guid userId)
    {
        this.DomainOrigin = domainOrigin;
        this.IsValidUser = isValiduser;
        this.CanHaveTrustedDevice = canHaveTrustedDevice;
        this.IsMfaEnabled = isMfaEnabled;
        this.IsMfaSetup = isMfaSetup;
        this.TrustedDeviceExpirationPeriod = trustedDeviceExpirationPeriod;
        this.UserId = userId;
    }

    /// <summary>
    /// Outputs values in the same order the constructor takes them. This lets a positional
    /// deconstruction round-trip through the constructor.
    /// </summary>
    public void Deconstruct(
        out DomainOrigin domainOrigin,
        out bool isValiduser,
        out bool canHaveTrustedDevice,
        out int trustedDeviceExpirationPeriod,
        out bool isMfaEnabled,
        out bool isMfaSetup,
        out Guid userId)
    {
        domainOrigin = this.DomainOrigin;
        isValiduser = this.IsValidUser;
        canHaveTrustedDevice = this.CanHaveTrustedDevice;
        trustedDeviceExpirationPeriod = this.TrustedDeviceExpirationPeriod;
        isMfaEnabled = this.IsMfaEnabled;
        isMfaSetup = this.IsMfaSetup;
        userId = this.UserId;
    }
}

/*
 * Result of the pre-sign-in validation call for a login. It describes the user's domain and roles
 * and which MFA, trusted-device, reset and branding options apply. Roles is read through
 * ArrayToFlagsConverter.
 */
using Common.Enums;
using Common.JsonConverters;
using Newtonsoft.Json;
using System;

namespace Application.Dto
{
    public class SigninValidationResultDto
    {
        public Guid DomainId { get; set; }
        public Guid UserId { get; set; }
        public string EmailMask { get; set; }
        /// <summary>
        /// The server field ArePushNotificationsEnabled binds to IsTgAuthenticatorSetup.
        /// </summary>
        [JsonProperty("ArePushNotificationsEnabled")]
        public bool IsTgAuthenticatorSetup { get; set; }

        public bool IsMfaPinSetup { get; set; }
        public bool IsFreeDomain { get; set; }

        [JsonConverter(typeof(ArrayToFlagsConverter<Roles>))]
        public Roles Roles { get; set; }
        public bool IsMfaEnabled { get; set; }
        public bool CanHaveTrustedDevice { get; set; }
        public int TrustedDeviceExpirationDays { get; set; }
        public bool IsAzureAdStaySignedInEnabled { get; set; }
        public bool IsAdPasswordResetAvailable { get; set; }
        public bool IsBrandingActive { get; set; }
        public bool IsPhoneSetup { get; set; }
        public bool IsResetMfaAvailable { get; set; }

        private static readonly string DefaultMask = "(***) ****-****";

        /// <summary>
        /// Starts as the fixed placeholder, so a response without PhoneMask still leaves something
        /// to display; an explicit null from the server overwrites it.
        /// </summary>
        public string PhoneMask { get; set; } = DefaultMask;

        public DomainOrigin DomainOrigin { get; set; }

        public DateTime? BrandingUpdatedAt { get; set; }

        public MfaType MfaType { get; set; }

        public bool IsRememberMeEnabled { get; set; }
    }
}

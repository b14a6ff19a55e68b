/*
 * Full profile of the signed-in user as the server returns it, held in
 * ApplicationContext.UserInfo. ApplicationContext reads SpApplicationWasApproved and
 * CanHaveCustomerElements from it to derive ApplicationRole, and reads DomainOrigin for the Azure
 * and on-premise flags. Roles is read through ArrayToFlagsConverter. Photo and MfaQrUrl go through
 * Base64Converter, which leaves them null when the value is not a string, is "default" or cannot
 * be decoded.
 */
using System;
using Application.Converters;
using Common.Enums;
using Common.JsonConverters;
using Newtonsoft.Json;

namespace Application.Dto
{
	public class UserInfoDto
	{
		[JsonProperty("id")]
		public Guid Id { get; set; }

        [JsonProperty("roles")]
        [JsonConverter(typeof(ArrayToFlagsConverter<Roles>))]
        public Roles Roles { get; set; }

        /// <summary>
        /// Typed as object, so whatever JSON shape arrives is kept in the form Newtonsoft produces.
        /// </summary>
        [JsonProperty("ip")]
        public object Ip { get; set; }

        [JsonProperty("dnsDomainName")]
        public string DnsDomainName { get; set; }

        [JsonProperty("domainActivationCode")]
        public string DomainActivationCode { get; set; }

        /// <summary>
        /// Nullable: a missing or null domainId stays null rather than Guid.Empty.
        /// </summary>
        [JsonProperty("domainId")]
        public Guid? DomainId { get; set; }

        [JsonProperty("domainStatus")]
        public DomainStatus DomainStatus { get; set; }

        [JsonProperty("isOnpremise")]
        public bool IsOnpremise { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("photo")]
        [JsonConverter(typeof( Base64Converter ))]
        public byte[] Photo { get; set; }

        [JsonProperty("phoneMfa")]
        public string PhoneMfa { get; set; }

        [JsonProperty("sentries")]
        public Sentry[] Sentries { get; set; }

        /// <summary>
        /// Nullable: a missing country code stays null rather than zero.
        /// </summary>
        [JsonProperty("phoneCountryCode")]
        public int? PhoneCountryCode { get; set; }

        [JsonProperty("isPhoneMfaActive")]
        public bool IsPhoneMfaActive { get; set; }

        [JsonProperty("isMfaActive")]
        public bool IsMfaActive { get; set; }

        [JsonProperty("mustSetupMfa")]
        public bool MustSetupMfa { get; set; }

        [JsonProperty("mfaToken")]
        public string MfaToken { get; set; }

        [JsonProperty("mfaTokenManual")]
        public string MfaTokenManual { get; set; }

        /// <summary>
        /// Decoded into bytes by Base64Converter, in the same way as Photo.
        /// </summary>
        [JsonProperty("mfaQrUrl")]
        [JsonConverter(typeof( Base64Converter ))]
        public byte[] MfaQrUrl { get; set; }

        [JsonProperty("emailHasToBeValidated")]
        public bool EmailHasToBeValidated { get; set; }

        [JsonProperty("link")]
        public Uri Link { get; set; }

        [JsonProperty("downloadSentryLink")]
        public Uri DownloadSentryLink { get; set; }

        [JsonProperty("downloadSecureConnectLink")]
        public Uri DownloadSecureConnectLink { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so it binds by default name matching, as UserEmail does.
        /// </summary>
        public bool ShouldSetupPhoneForPasswordReset { get; set; }

        [JsonProperty("spApplicationWasSubmitted")]
        public bool SpApplicationWasSubmitted { get; set; }

        /// <summary>
        /// Picks between the approved and the corporate variants of the admin and technician roles
        /// in ApplicationContext.GetApplicationRole.
        /// </summary>
        [JsonProperty("spApplicationWasApproved")]
        public bool SpApplicationWasApproved { get; set; }

        [JsonProperty("spApplicationIsPending")]
        public bool SpApplicationIsPending { get; set; }

        [JsonProperty("isEulaAccepted")]
        public bool IsEulaAccepted { get; set; }

        [JsonProperty("userIdHash")]
        public string UserIdHash { get; set; }

        [JsonProperty("personalMachineLimit")]
        public int PersonalMachineLimit { get; set; }

        [JsonProperty("popcashWid")]
        public object PopcashWid { get; set; }

        [JsonProperty("admavenWid")]
        public object AdmavenWid { get; set; }

        [JsonProperty("admavenBid")]
        public object AdmavenBid { get; set; }

        /// <summary>
        /// For an approved technician, decides between TechAdmin and SpTechUser in
        /// ApplicationContext.GetApplicationRole.
        /// </summary>
        [JsonProperty("canHaveCustomerElements")]
        public bool CanHaveCustomerElements { get; set; }

        /// <summary>
        /// Source of ApplicationContext.IsAzureUser and IsOnPremiseUser.
        /// </summary>
        [JsonProperty("domainOrigin")]
        public DomainOrigin DomainOrigin { get; set; }

        public string UserEmail { get; set; }
    }
}

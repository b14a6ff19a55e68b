/*
 * Constants shared across the app: input length limits, timeouts, file and folder names, help-page
 * addresses and Azure AD sign-in values. Numeric values are `const`, so they are compiled into any
 * assembly that uses them, and changing one means rebuilding those assemblies too. The timeout and
 * the scope array are `static readonly` because `TimeSpan` and arrays cannot be `const`.
 */
using System;

namespace Application
{
    public static class AppConstants
    {
        public const int SCREEN_RESOLUTION_MAX_LENGTH = 4;
        public const int SCREEN_RESOLUTION_MIN_LENGTH = 1;
        public const int ENCRYPTION_KEY_LENGTH = 16;
        public const int CONNECT_RDP_SESSION_DURATION_IN_SECONDS = 20;
        public const double RESET_PASSWORD_USING_SMS_SEND_CODE_INACTIVITY_DURATION = 60;
        public const int RememberMeExpirationDays = 30;
        public const int MfaLength = 6;
        public const int PhoneNumberMinLength = 5;
        public const int PhoneNumberMaxLength = 11;
        public const int SmsPinMinLength = 4;
        public const int TrustedDeviceNoExpirationValue = 0;
        public const string SYSTEM_FOLDERS_NAME = "FenleLio";
        public const string HeadlessConnectorFileName = "TG.Windows.Connector.exe";
        public const string HeadlessConnectorArchiveName = "HeadlessConnector.zip";

        #region links
        public const string SupportLink = "https://www.connector.example/contact-us";
        public const string InstallSentryLink = "https://www.connector.example/docs/installsentry";
        public const string FenleLioLink = "https://www.connector.example";
        public const string FenleLioAddAppLink = "https://www.connector.example/docs/addapp";
        public const string FenleLioManageAssignmentsLink = "https://www.connector.example/docs/assignusertodesktop";
        public const string FenleLioAddCustomerDomain = "https://www.connector.example/docs/addcustomerdomain";
        public const string FenleLioBlobStorageUrl = "https://storage.connector.example";
        public const string AddFenleLioSecureConnectLink = "https://www.connector.example/docs/addsecureconnect";
        /// <summary>
        /// 30 seconds, built once at type initialisation because `TimeSpan` has no constant form.
        /// </summary>
        public static readonly TimeSpan MfaRequestTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Microsoft identity platform v2.0 logout endpoint under the "organizations" tenant
        /// segment, which covers work and school accounts rather than personal ones.
        /// </summary>
        public const string AzureAdSignOutUrl =
            "https://login.microsoftonline.com/organizations/oauth2/v2.0/logout";
        public static readonly string[] AzureAdScopes =
            new[] {
                "user.read"
                    };
        #endregion
    }
}

/*
 * Gets an Azure AD access token through MSAL for a named user and passes it, encrypted, to the
 * user service to log that user in. Both public login paths try a silent token from the cache
 * first. AuthenticateAsync then falls back to a forced interactive login, while
 * TryAuthenticateInSilentModeAsync returns false instead. Each token request and each sign-out
 * runs inside an AzureAdSessionHolder, which binds the MSAL token cache to local storage only when
 * stay-signed-in is enabled.
 */
namespace Application.Services.AzureAd
{
    using static Application.Services.HybridEncryptionService;
    using System.Threading.Tasks;
    using Application.Context;
    using Application.Helpers;
    using Application.User;
    using Dto;
    using Microsoft.Identity.Client;
    using NLog;
    using System.Linq;

    public class AzureAdAuthenticationService : IAzureAdAuthenticationService
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(AzureAdAuthenticationService));

        /// <summary>
        /// Built once per process and shared by every instance, so all token requests and sign-outs
        /// see the same account cache. The false argument turns off MSAL's authority validation.
        /// </summary>
        private static readonly IPublicClientApplication _publicClientApp =
            PublicClientApplicationBuilder.Create(AppSettings.AzureAd.ClientId)
                                          .WithRedirectUri(AppSettings.AzureAd.RedirectUri)
                                          .WithAuthority(AppSettings.AzureAd.Authority, false)
                                          .Build();

        private readonly IUserService _userService;
        private readonly MsalTokenLocalStorageCacheHelper _tokenCacheHelper;

        public AzureAdAuthenticationService(IUserService userService, MsalTokenLocalStorageCacheHelper tokenCacheHelper)
        {
            _userService = userService;
            _tokenCacheHelper = tokenCacheHelper;
        }

        public async Task AuthenticateAsync(string username)
        {
            var azureLoginToken = await GetAzureLoginTokenAsync(username);
            await AuthenticateAsync(username, azureLoginToken);
        }

        public async Task SignOutAsync(string username)
        {
            // The holder lives until the method ends, so the account removal below acts on the
            // bound cache.
            using var sessionHolder = InitAzureAdSessionHolder();
            // The local logout is not undone if MSAL fails below, because MSAL errors are only
            // logged.
            _userService.LogoutUser();

            try
            {
                var accounts = await _publicClientApp.GetAccountsAsync();
                var account = accounts.FirstOrDefault(acc => string.Equals(acc.Username, username, System.StringComparison.OrdinalIgnoreCase));
                if (account != null)
                {
                    await _publicClientApp.RemoveAsync(account);
                }
            }
            catch (MsalException ex)
            {
                LogHelper.LogError(logger, "SignOut", $"Error signing-out user: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns false only when MSAL needs user interaction. Any other exception, including one
        /// from the login call, reaches the caller.
        /// </summary>
        public async Task<bool> TryAuthenticateInSilentModeAsync(string username)
        {
            var isAuthorized = false;
            try
            {
                var azureLoginToken = await RequestLoginTokenInSilentMode(username);
                await AuthenticateAsync(username, azureLoginToken);
                isAuthorized = true;
            }
            catch (MsalUiRequiredException)
            {
                // Do not throw exception because of prompt to enter credentials
            }

            return isAuthorized;
        }

        private async Task AuthenticateAsync(string username, string token)
        {
            // Encrypt token with PKI
            var encryptedToken = EncryptData(token);

            await _userService.LoginAzureAdUserAsync(username, encryptedToken);
        }

        private async Task<IAccount> GetAccount(string username)
        {
            // Returns null when no cached account has this username, compared case-insensitively.
            // The silent request then fails with MsalUiRequiredException, which the callers treat
            // as needing a prompt.
            var accounts = await _publicClientApp.GetAccountsAsync();
            return accounts.FirstOrDefault(acc => string.Equals(acc.Username, username, System.StringComparison.OrdinalIgnoreCase));
        }

        private async Task<string> GetAzureLoginTokenAsync(string username)
        {
            string token;
            try
            {
                token = await RequestLoginTokenInSilentMode(username);
            }
            catch (MsalUiRequiredException)
            {
                token = await RequestLoginTokenWithPrompt(username);
            }

            return token;
        }

        private async Task<string> RequestLoginTokenInSilentMode(string username)
        {
            // The holder must outlive ExecuteAsync, since the token lookup and any refresh go
            // through the bound cache.
            using var sessionHolder = InitAzureAdSessionHolder();
            var account = await GetAccount(username);
            return (await _publicClientApp.AcquireTokenSilent(AppConstants.AzureAdScopes, account)
                .ExecuteAsync()).AccessToken;
        }

        private async Task<string> RequestLoginTokenWithPrompt(string username)
        {
            using var sessionHolder = InitAzureAdSessionHolder();
            var account = await GetAccount(username);

            // ForceLogin makes the user enter credentials even when a sign-in session already
            // exists.
            var interactiveParams = _publicClientApp.AcquireTokenInteractive(AppConstants.AzureAdScopes)
                                                    .WithPrompt(Prompt.ForceLogin);
            // A known account is passed directly. Otherwise the username only pre-fills the
            // sign-in page as a login hint.
            interactiveParams = account == null
                ? interactiveParams.WithLoginHint(username)
                : interactiveParams.WithAccount(account);

            return (await interactiveParams.ExecuteAsync()).AccessToken;
        }

        private AzureAdSessionHolder InitAzureAdSessionHolder()
        {
            // With stay-signed-in off, the default holder has no cache helper, so nothing is bound
            // and tokens stay in MSAL's in-memory cache only.
            if (!ApplicationContext.Instance.IsAzureAdStaySignedInEnabled)
            {
                return AzureAdSessionHolder.CreateDefault();
            }

            return AzureAdSessionHolder.Create(_tokenCacheHelper, _publicClientApp.UserTokenCache);
        }
    }
}

/*
 * Processes a shortcut for a user whose sign-in validation reports a directory origin, which is
 * the only case CanHandle accepts. HandleAsync runs three steps in order: a silent sign-in for the
 * shortcut's user name, then trusted-device authentication by the shortcut's device id, then a
 * remote desktop session started with a name-only credential. Each step runs only if the one
 * before it succeeded. Each path that does not throw ends with one LoadAsync call carrying
 * Warning, Failed or Success.
 */
using Application.Helpers;
using Application.Services.AzureAd;
using Domain;
using Domain.Common;
using Domain.Shortcut;
using NLog;
using System.Threading.Tasks;
using FenleLio.WindowsConnector.Application.Helpers;

namespace Application.Shortcut.Handlers
{
    /// <summary>
    /// Handles shortcuts of directory-account users, signing in silently instead of using stored
    /// credentials.
    /// </summary>
    internal sealed class AzureUserShortcutHandler : IShortcutHandler
    {
        private readonly Logger _logger;
        private readonly IAzureAdAuthenticationService _azureAdAuthenticationService;
        private readonly IShortcutCredentialsService _credentialsService;
        private readonly IShortcutService _shortcutService;
        private readonly IShortcutUILoader _shortcutUILoader;
        private readonly ITrustedDeviceAuthenticationService _trustedDeviceAuthenticationService;

        public AzureUserShortcutHandler(
            IShortcutUILoader shortcutUILoader,
            IAzureAdAuthenticationService azureAdAuthenticationService,
            IShortcutCredentialsService credentialsService,
            IShortcutService shortcutService,
            ITrustedDeviceAuthenticationService trustedDeviceAuthenticationService)
        {
            // Named "Shortcut", the same logger name the other shortcut handlers request.
            _logger = LogManager.GetLogger("Shortcut");
            _azureAdAuthenticationService = azureAdAuthenticationService;
            _credentialsService = credentialsService;
            _shortcutService = shortcutService;
            _shortcutUILoader = shortcutUILoader;
            _trustedDeviceAuthenticationService = trustedDeviceAuthenticationService;
        }

        public bool CanHandle(ShortcutProcessorContext context)
        {
            // A null validation result means there is no sign-in data, so the handler declines
            // instead of dereferencing it; RolesHelper.IsAzureUser decides from DomainOrigin
            // alone.
            return context.SignInValidationResult == null 
                ? false 
                : RolesHelper.IsAzureUser(context.SignInValidationResult.DomainOrigin);
        }

        public async Task HandleAsync(ShortcutProcessorContext context)
        {
            // If silent sign-in fails, the user is warned and the device is never authenticated.
            if (!await CanStartRdpSessionAsync(context.ShortcutData.Username))
            {
                await _shortcutUILoader.LoadAsync(ShortcutProcessingStatus.Warning, context);
                return;
            }

            // Reached only after the silent sign-in returned true; the device id is taken
            // unchanged from the shortcut data.
            var authenticationResult = await AuthenticateDeviceAsync(context.ShortcutData.DeviceId);

            // A shortcut run on the wrong trusted device is deleted.
            if (authenticationResult == AuthenticationResult.IncorrectTrustedDevice)
            {
                // This case is logged here because AuthenticateDeviceAsync logs only Failed; only
                // the shortcut file is deleted, and stored credentials are left as they are.
                LogError(Error.FromMessage("There is an attempt to run the shortcut file on the incorrect trusted device."));
                _shortcutService.DeleteShortcut(context.FilePath);
            }

            // Stays false for every result other than OK, so IncorrectTrustedDevice and Failed
            // both reach the final LoadAsync as Failed.
            var started = false;
            if (authenticationResult == AuthenticationResult.OK)
            {
                started = await TryStartRdpSessionAsync(context);
            }        

            // Success is shown only when the session started; a device authentication failure
            // or a session that could not start shows Failed.
            await _shortcutUILoader.LoadAsync(started ? ShortcutProcessingStatus.Success : ShortcutProcessingStatus.Failed, context);
        }

        /// <summary>
        /// Returns the service's Value unchanged and logs only the Failed outcome, falling back to
        /// a generic message when the service supplied no Error.
        /// </summary>
        private async Task<AuthenticationResult> AuthenticateDeviceAsync(string deviceId)
        {
            LogHelper.LogInfo(_logger, nameof(AuthenticateDeviceAsync), "Authenticate TrustedDevice");

            var trustedDeviceAutheticationResult = await _trustedDeviceAuthenticationService.AuthenticateDeviceForAzureUserAsync(deviceId);
            var authenticationResult = trustedDeviceAutheticationResult.Value;

            if (authenticationResult == AuthenticationResult.Failed)
            {
                LogError(trustedDeviceAutheticationResult.Error ?? Error.FromMessage("Unable to authenticate user"));
            }

            return authenticationResult;
        }

        /// <summary>
        /// A null user name short-circuits to false without calling the directory service, and
        /// HandleAsync then shows Warning.
        /// </summary>
        private async Task<bool> CanStartRdpSessionAsync(string userName)
        {
            return userName == null
                ? false
                : await _azureAdAuthenticationService.TryAuthenticateInSilentModeAsync(userName);
        }

        private void LogError(Error error)
        {
            // Forwards the error's exception, message and extra parameters under the
            // "OpenShortcut" operation name used by the other shortcut handlers.
            LogHelper.LogError(_logger, "OpenShortcut", error.Exception, error.Message, error.AdditionalParams);
        }

        private async Task<bool> TryStartRdpSessionAsync(ShortcutProcessorContext context)
        {
            // Directory users carry no password, so only the user name is passed to start the
            // session.
            var credentials = new Credentials { Username = context.ShortcutData.Username };
            // True means the session started; HandleAsync turns false into Failed.
            return await _shortcutService.StartRdpFromShortcut(context.ShortcutData, credentials);
        }
    }
}

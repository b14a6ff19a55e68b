/*
 * Final step for a healthy shortcut. It authenticates the trusted device with the stored
 * credentials and the shortcut's device id, then acts on the result. On OK it starts the remote
 * desktop session, on IncorrectTrustedDevice it removes the stored credentials and the shortcut
 * file, and on Failed it shows a warning. AuthenticateDeviceAsync logs both failing outcomes, so
 * HandleAsync only chooses the status. The status starts as Success and is lowered to Failed where
 * needed, and the Failed case returns early, so LoadAsync runs once on every path.
 */
using Application.Helpers;
using Domain;
using Domain.Common;
using Domain.Shortcut;
using NLog;
using System.Threading.Tasks;

namespace Application.Shortcut.Handlers
{
    /// <summary>
    /// The fallback handler that runs when no earlier handler claimed the context, so the data,
    /// credentials and validation result are all present.
    /// </summary>
    internal sealed class RunRdpSessionHandler : IShortcutHandler
    {
        private readonly Logger _logger;
        private readonly IShortcutCredentialsService _credentialsService;
        private readonly IShortcutService _shortcutService;
        private readonly IShortcutUILoader _shortcutUILoader;
        private readonly ITrustedDeviceAuthenticationService _trustedDeviceAuthenticationService;

        public RunRdpSessionHandler(
            IShortcutUILoader shortcutUILoader,
            IShortcutCredentialsService credentialsService,
            IShortcutService shortcutService,
            ITrustedDeviceAuthenticationService trustedDeviceAuthenticationService)
        {
            // Same logger name, "Shortcut", as the other shortcut handlers.
            _logger = LogManager.GetLogger("Shortcut");
            _credentialsService = credentialsService;
            _shortcutService = shortcutService;
            _shortcutUILoader = shortcutUILoader;
            _trustedDeviceAuthenticationService = trustedDeviceAuthenticationService;
        }

        public bool CanHandle(ShortcutProcessorContext context)
        {
            return true; // always true, as this handler is fallback and is resposible for healthy shortcut files
        }

        public async Task HandleAsync(ShortcutProcessorContext context)
        {
            // Here the device is authenticated with the stored credentials, not with a silent
            // sign-in.
            var authenticationResult = await AuthenticateDeviceAsync(context.Credentials, context.ShortcutData.DeviceId);
            // A started session keeps this default, and so does any result that matches none of
            // the cases below.
            var status = ShortcutProcessingStatus.Success;

            switch (authenticationResult)
            {
                // Credentials stored for this user are removed together with the shortcut, then
                // Failed is shown.
                case AuthenticationResult.IncorrectTrustedDevice:
                    // Credentials are removed by user name before the file is deleted; the outcome
                    // of either call is not checked.
                    DeleteCredentials(context.Credentials);
                    _shortcutService.DeleteShortcut(context.FilePath);
                    status = ShortcutProcessingStatus.Failed;
                    break;

                case AuthenticationResult.OK:
                    // A session that could not start shows Failed.
                    if (!await TryStartRdpSessionAsync(context))
                    {
                        status = ShortcutProcessingStatus.Failed;
                    }
                    break;

                case AuthenticationResult.Failed:
                    // Loads Warning directly and returns, skipping the final LoadAsync, so a
                    // second status is never shown.
                    await _shortcutUILoader.LoadAsync(ShortcutProcessingStatus.Warning, context);
                    return; // will not show successful authentication message
            }           

            // Shows Success or Failed depending on the case taken; for example, OK followed by a
            // session that fails to start gives Failed.
            await _shortcutUILoader.LoadAsync(status, context);
        }

        /// <summary>
        /// Logs both failing outcomes here; Failed uses the service's Error, or a generic message
        /// when none was given.
        /// </summary>
        private async Task<AuthenticationResult> AuthenticateDeviceAsync(Credentials credentials, string deviceId)
        {
            LogHelper.LogInfo(_logger, nameof(AuthenticateDeviceAsync), "Authenticate TrustedDevice");

            var trustedDeviceAutheticationResult = await _trustedDeviceAuthenticationService.AuthenticateDeviceAsync(credentials, deviceId);
            var authenticationResult = trustedDeviceAutheticationResult.Value;

            if (authenticationResult == AuthenticationResult.Failed)
            {
                LogError(trustedDeviceAutheticationResult.Error ?? Error.FromMessage("Unable to authenticate user"));
            }
            else if (authenticationResult == AuthenticationResult.IncorrectTrustedDevice)
            {
                LogError(Error.FromMessage("There is an attempt to run the shortcut file on the incorrect trusted device."));
            }

            return authenticationResult;
        }

        private void DeleteCredentials(Credentials credentials)
        {
            _credentialsService.TryDeleteCredentials(credentials.Username);
        }

        private void LogError(Error error)
        {
            LogHelper.LogError(_logger, "OpenShortcut", error.Exception, error.Message, error.AdditionalParams);
        }

        private async Task<bool> TryStartRdpSessionAsync(ShortcutProcessorContext context)
        {
            // Passes the stored credentials as they are, password included; true means the session
            // started.
            return await _shortcutService.StartRdpFromShortcut(context.ShortcutData, context.Credentials);
        }
    }
}

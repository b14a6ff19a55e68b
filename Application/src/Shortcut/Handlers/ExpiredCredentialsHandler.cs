/*
 * Handles stored credentials that the credentials service does not accept, given the account's
 * trusted device expiration days. It reports Failed when MFA is enabled but no MFA PIN is set up,
 * and Warning otherwise. Unlike several other handlers, it deletes neither the shortcut nor the
 * credentials.
 */
using Application.Helpers;
using Domain.Shortcut;
using NLog;
using System.Threading.Tasks;

namespace Application.Shortcut.Handlers
{
    internal class ExpiredCredentialsHandler : IShortcutHandler
    {
        private readonly Logger _logger;
        private readonly IShortcutCredentialsService _shortcutCredentials;
        private readonly IShortcutUILoader _shortcutUILoader;

        public ExpiredCredentialsHandler(IShortcutUILoader shortcutUILoader, IShortcutCredentialsService shortcutCredentials)
        {
            _logger = LogManager.GetLogger("Shortcut");
            _shortcutCredentials = shortcutCredentials;
            _shortcutUILoader = shortcutUILoader;
        }

        public bool CanHandle(ShortcutProcessorContext context)
        {
            // SignInValidationResult is dereferenced without a check. Under ShortcutProcessor this
            // is reached only after UserAuthentificationFailedHandler, which claims every context
            // whose result is null.
            return !_shortcutCredentials.IsCredentialsValid(
                context.Credentials,
                context.SignInValidationResult.TrustedDeviceExpirationDays);
        }

        public async Task HandleAsync(ShortcutProcessorContext context)
        {
            // Enabled MFA without a PIN is treated as a hard failure, so the Warning path is never
            // reached for such accounts.
            if (context.SignInValidationResult.IsMfaEnabled && !context.SignInValidationResult.IsMfaPinSetup)
            {
                LogHelper.LogError(_logger, "OpenShortcut", "Mfa is not set up.");
                await _shortcutUILoader.LoadAsync(ShortcutProcessingStatus.Failed, context);
                return;
            }

            await _shortcutUILoader.LoadAsync(ShortcutProcessingStatus.Warning, context);
        }
    }
}

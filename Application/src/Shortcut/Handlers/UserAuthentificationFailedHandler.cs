/*
 * Handles contexts where sign-in validation produced no result, or where the account may not use a
 * trusted device. Both cases report Failed, but only the trusted device refusal also deletes the
 * shortcut file.
 */
using Application.Helpers;
using Domain.Shortcut;
using NLog;
using System.Threading.Tasks;

namespace Application.Shortcut.Handlers
{
    internal sealed class UserAuthentificationFailedHandler : IShortcutHandler
    {
        private readonly Logger _logger;
        private readonly IShortcutUILoader _shortcutUILoader;
        private readonly IShortcutService _shortcutService;

        public UserAuthentificationFailedHandler(IShortcutUILoader shortcutUILoader, IShortcutService shortcutService)
        {
            _logger = LogManager.GetLogger("Shortcut");
            _shortcutUILoader = shortcutUILoader;
            _shortcutService = shortcutService;
        }

        public bool CanHandle(ShortcutProcessorContext context)
        {
            // A null result is what ShortcutProcessor.SignInUserAsync returns after any validation
            // error other than LimitedAccessException.
            return context.SignInValidationResult == null || !context.SignInValidationResult.CanHaveTrustedDevice;
        }

        public async Task HandleAsync(ShortcutProcessorContext context)
        {
            // The null-conditional makes a null result compare as not false, so a failed
            // validation skips the deletion and keeps the file.
            if (context.SignInValidationResult?.CanHaveTrustedDevice == false)
            {
                LogHelper.LogError(_logger, "OpenShortcut", "Trusted Device is not enabled");
                _shortcutService.DeleteShortcut(context.FilePath);

            }

            await _shortcutUILoader.LoadAsync(ShortcutProcessingStatus.Failed, context);
        }
    }
}

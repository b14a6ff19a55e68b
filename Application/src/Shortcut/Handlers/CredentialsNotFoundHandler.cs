/*
 * Handles a shortcut for which no stored credentials were loaded into the context. It logs at info
 * level, deletes the shortcut file and reports Failed, and it leaves the stored credentials
 * untouched.
 */
using Application.Helpers;
using Domain.Shortcut;
using NLog;
using System.Threading.Tasks;

namespace Application.Shortcut.Handlers
{
    internal sealed class CredentialsNotFoundHandler : IShortcutHandler
    {
        private readonly Logger _logger;
        private readonly IShortcutUILoader _shortcutUILoader;
        private readonly IShortcutService _shortcutService;

        public CredentialsNotFoundHandler(IShortcutUILoader shortcutUILoader, IShortcutService shortcutService)
        {
            _logger = LogManager.GetLogger("Shortcut");
            _shortcutUILoader = shortcutUILoader;
            _shortcutService = shortcutService;
        }

        public bool CanHandle(ShortcutProcessorContext context)
        {
            // Credentials are also null when the shortcut had no username, since
            // CreateContextAsync then skips reading them.
            return context.Credentials == null;
        }

        public async Task HandleAsync(ShortcutProcessorContext context)
        {
            LogHelper.LogInfo(_logger, nameof(HandleAsync), "No credentials are found.");

            _shortcutService.DeleteShortcut(context.FilePath);
            await _shortcutUILoader.LoadAsync(ShortcutProcessingStatus.Failed, context);
        }
    }
}

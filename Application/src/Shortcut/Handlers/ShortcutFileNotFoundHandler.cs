/*
 * Checked first by ShortcutProcessor, this handler catches a path where no file exists. It logs
 * the error with the path and reports Failed, and it deletes nothing because there is no file to
 * remove.
 */
using Application.Helpers;
using Domain.Shortcut;
using NLog;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Application.Shortcut.Handlers
{
    internal sealed class ShortcutFileNotFoundHandler : IShortcutHandler
    {
        private readonly Logger _logger;
        private readonly IShortcutUILoader _shortcutUILoader;

        public ShortcutFileNotFoundHandler(IShortcutUILoader shortcutUILoader)
        {
            _logger = LogManager.GetLogger("Shortcut");
            _shortcutUILoader = shortcutUILoader;
        }

        public bool CanHandle(ShortcutProcessorContext context)
        {
            // File.Exists returns false rather than throwing for null, empty or malformed paths
            // and for files the process cannot access, so all of those cases end up here.
            return !File.Exists(context.FilePath);
        }

        public async Task HandleAsync(ShortcutProcessorContext context)
        {
            LogError(context);
            await _shortcutUILoader.LoadAsync(ShortcutProcessingStatus.Failed, context);
        }

        private void LogError(ShortcutProcessorContext context)
        {
            var additionalParams = new Dictionary<string, object> { { "shortcutFile", context.FilePath } };
            LogHelper.LogError(_logger, "OpenShortcut", "Shortcut path is invailid or file does not exist", additionalParams);
        }
    }
}

/*
 * Handles shortcut files whose data could not be read, or whose recorded device id the trusted
 * device service does not accept for this machine. When chosen, it deletes any stored credentials
 * for the shortcut's user, logs which of the two cases applied, deletes the shortcut file and
 * reports Failed to the UI loader. ShortcutProcessor checks it second, after missing files have
 * been ruled out, so null data here means an existing file could not be parsed.
 */
using Application.Helpers;
using Domain;
using Domain.Shortcut;
using NLog;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Application.Shortcut.Handlers
{
    internal sealed class CorruptedShortcutFileHandler : IShortcutHandler
    {
        private readonly Logger _logger;
        private readonly IShortcutCredentialsService _credentialsService;
        private readonly IShortcutUILoader _shortcutUILoader;
        private readonly IShortcutService _shortcutService;
        private readonly ITrustedDeviceService _trustedDeviceService;

        public CorruptedShortcutFileHandler(
            IShortcutUILoader shortcutUILoader,
            IShortcutCredentialsService credentialsService,
            IShortcutService shortcutService,
            ITrustedDeviceService trustedDeviceService)
        {
            _logger = LogManager.GetLogger("Shortcut");
            _credentialsService = credentialsService;
            _shortcutUILoader = shortcutUILoader;
            _shortcutService = shortcutService;
            _trustedDeviceService = trustedDeviceService;
        }

        public bool CanHandle(ShortcutProcessorContext context)
        {
            // The null check comes first, so BelongsToCurrentDevice is only called with data it
            // can read DeviceId from.
            return context.ShortcutData == null || !BelongsToCurrentDevice(context.ShortcutData);
        }

        public async Task HandleAsync(ShortcutProcessorContext context)
        {
            // Credentials are null when the data was unreadable or carried no username, because
            // CreateContextAsync reads credentials only for a non-empty username.
            if (context.Credentials != null)
            {
                DeleteCredentials(context.Credentials);
            }

            LogError(context);

            _shortcutService.DeleteShortcut(context.FilePath);
            // Failed is reported after the invalid shortcut has been removed.
            await _shortcutUILoader.LoadAsync(ShortcutProcessingStatus.Failed, context);
        }

        private bool BelongsToCurrentDevice(ShortcutData data)
        {
            return _trustedDeviceService.IsCurrentIdOrCompatible(data.DeviceId);
        }

        private void DeleteCredentials(Credentials credentials)
        {
            _credentialsService.TryDeleteCredentials(credentials.Username);
        }

        private void LogError(ShortcutProcessorContext context)
        {
            // Non-null data can only reach this point because CanHandle matched on a device
            // mismatch, which selects the second message.
            var message = context.ShortcutData == null
                ? "Unable to read shortcut data. It was corrupted or modified."
                : "The shortcut is invalid. It's originated from another device.";
            var additionalParams = new Dictionary<string, object> { { "shortcutFile", context.FilePath } };

            LogHelper.LogError(_logger, "OpenShortcut", message, additionalParams);
        }
    }
}

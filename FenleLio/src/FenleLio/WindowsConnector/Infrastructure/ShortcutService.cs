/*
 * Creates, reads and deletes shortcut files and starts an RDP session from one. A shortcut is the
 * JSON of a ShortcutData, encrypted with the injected IEncryption and named after the resource, so
 * CreateShortcutAsync and ReadShortcutAsync depend on the same encryption. Starting a session
 * rebuilds a Machine or PublishedApp from the stored id and name and passes it to the matching
 * service. Shortcut credentials are saved through the shortcut credentials service, stamped with
 * the current local time.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Application.Context;
using Application.Helpers;
using Application.Machines.Services;
using Application.PublishedApps.Services;
using Application.Services;
using Application.Shortcut;
using Domain;
using Domain.Machine;
using Domain.PublishedApp;
using Domain.Shortcut;
using Newtonsoft.Json;
using NLog;

namespace FenleLio.WindowsConnector.Infrastructure
{
    /// <summary>
    /// A shortcut is a file per desktop or app in the shortcuts folder holding its ShortcutData,
    /// encrypted.
    /// </summary>
    public class ShortcutService : IShortcutService
    {
        public const string FileExtension = ".fenlelio";

        private readonly Logger _logger = LogManager.GetLogger("Shortcut");
        private readonly string _shortcutsFolder;
        private readonly IEncryption _encryption;
        private readonly ITrustedDeviceService _trustedDeviceService;
        private readonly IShortcutCredentialsService _credentialsService;
        private readonly IMachinesService _machinesService;
        private readonly IPublishedAppsService _publishedAppsService;

        public ShortcutService(
            string shortcutsFolder,
            IEncryption encryption,
            ITrustedDeviceService trustedDeviceService,
            IShortcutCredentialsService credentialsService,
            IMachinesService machinesService,
            IPublishedAppsService publishedAppsService)
        {
            _shortcutsFolder = shortcutsFolder;
            _encryption = encryption;
            _trustedDeviceService = trustedDeviceService;
            _credentialsService = credentialsService;
            _machinesService = machinesService;
            _publishedAppsService = publishedAppsService;
        }

        /// <summary>
        /// The path depends only on the resource name: for example, "Desk" gives Desk.fenlelio in
        /// the shortcuts folder. Resources with the same name therefore map to the same file.
        /// </summary>
        public string GetShortcutPath(IRemoteResource resource) =>
            Path.Combine(_shortcutsFolder, resource.Name + FileExtension);

        public async Task CreateShortcutAsync(IRemoteResource resource)
        {
            // AppName is set only for applications, and StartRdpFromShortcut uses an empty AppName
            // to tell a desktop from an app. RemoteMachineId holds the resource id in both cases.
            // DeviceId records the installation that made the shortcut.
            var data = new ShortcutData
            {
                Username = ApplicationContext.Instance.UserName,
                AppName = resource.IsApplication ? resource.Name : null,
                RemoteMachineId = resource.Id,
                DeviceId = _trustedDeviceService.GetId()
            };

            // This creates the folder on first use and does nothing if the folder already exists,
            // so the write below has a target.
            Directory.CreateDirectory(_shortcutsFolder);
            await File.WriteAllTextAsync(GetShortcutPath(resource), _encryption.EncryptString(JsonConvert.SerializeObject(data)));
        }

        public void DeleteShortcut(string filePath)
        {
            try
            {
                // Only IO, access and bad-path errors are logged and swallowed; any other
                // exception reaches the caller.
                File.Delete(filePath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                LogHelper.LogWarn(_logger, nameof(DeleteShortcut), ex.Message, null);
            }
        }

        public async Task<ShortcutData> ReadShortcutAsync(string path)
        {
            try
            {
                // Any failure (missing file, failed decryption or bad JSON) is logged and gives
                // null, so callers must check for null.
                return JsonConvert.DeserializeObject<ShortcutData>(_encryption.DecryptString(await File.ReadAllTextAsync(path)));
            }
            catch (Exception ex)
            {
                LogHelper.LogWarn(_logger, nameof(ReadShortcutAsync), ex.Message, null);
                return null;
            }
        }

        public async Task<bool> StartRdpFromShortcut(ShortcutData data, Credentials credentials)
        {
            try
            {
                // An empty or null AppName means a desktop. The Machine or PublishedApp built here
                // carries only the stored id and, for apps, the name.
                if (string.IsNullOrEmpty(data.AppName))
                {
                    await _machinesService.StartRdpSessionAsync(new Machine { Id = data.RemoteMachineId }, credentials);
                }
                else
                {
                    await _publishedAppsService.StartRdpSessionAsync(new PublishedApp { ResourceId = data.RemoteMachineId, Name = data.AppName }, credentials);
                }

                // Errors from either session service are logged and turned into false, so the
                // caller sees only success or failure.
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(_logger, nameof(StartRdpFromShortcut), ex);
                return false;
            }
        }

        public bool TrySaveCredentials(string username, string password)
        {
            // CreatedAt is the local time now, which IsCredentialsValid later compares against
            // DateTime.Now to expire the entry.
            return _credentialsService.TrySaveCredentials(new Credentials { Username = username, Password = password, CreatedAt = DateTime.Now });
        }
    }
}

/*
 * Persists an MSAL token cache to a single file across runs. Bind hooks the cache's access
 * callbacks. Before each access, the file's bytes are loaded into the cache; after an access that
 * changed the cache, it is written back to the file. A static lock serializes these reads and
 * writes across all instances in the process.
 */
namespace Application.Services.AzureAd
{
    using System;
    using System.IO;
    using Microsoft.Identity.Client;

    /// <summary>
    /// Keeps MSAL's token cache in a file in the settings folder
    /// (local application data + AppConstants.SYSTEM_FOLDERS_NAME) while bound to a token cache.
    /// </summary>
    public class MsalTokenLocalStorageCacheHelper
    {
        private static readonly object FileLock = new object();

        private readonly string _cacheFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            AppConstants.SYSTEM_FOLDERS_NAME,
            "msal_token_cache.bin");

        public void Bind(ITokenCache tokenCache)
        {
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }

        public void Unbind(ITokenCache tokenCache)
        {
            tokenCache.SetBeforeAccess(null);
            tokenCache.SetAfterAccess(null);
        }

        private void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (FileLock)
            {
                // When the file is missing, null is passed to DeserializeMsalV3 instead of
                // attempting a read.
                args.TokenCache.DeserializeMsalV3(File.Exists(_cacheFilePath) ? File.ReadAllBytes(_cacheFilePath) : null);
            }
        }

        private void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            if (!args.HasStateChanged)
            {
                return;
            }

            lock (FileLock)
            {
                // Creating the folder first lets the first write succeed. The call does nothing
                // when the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(_cacheFilePath));
                File.WriteAllBytes(_cacheFilePath, args.TokenCache.SerializeMsalV3());
            }
        }
    }
}

/*
 * Stores shortcut credentials in one encrypted dictionary keyed by the user name lowercased with
 * the invariant culture. Every call reads the whole dictionary, and the calls that change it write
 * the whole dictionary back.
 */
using System;
using System.Collections.Generic;
using Application;
using Application.Services;
using Application.Shortcut;
using Domain;

namespace FenleLio.WindowsConnector.Infrastructure
{
    /// <summary>
    /// Shortcut credentials per user, kept encrypted in a file in the settings folder.
    /// </summary>
    public class ShortcutCredentialsService : IShortcutCredentialsService
    {
        private readonly EncryptedFileStore<Dictionary<string, Credentials>> _store;

        public ShortcutCredentialsService(string settingsFolder, IEncryption encryption)
        {
            _store = new EncryptedFileStore<Dictionary<string, Credentials>>(System.IO.Path.Combine(settingsFolder, "shortcut-credentials.dat"), encryption);
        }

        public bool TrySaveCredentials(Credentials tgCreds)
        {
            var all = _store.Read();
            // Lowercasing here and on lookup means a save for "User1" is found by "USER1". Saving
            // the same user again replaces the entry. The method always returns true.
            all[tgCreds.Username.ToLowerInvariant()] = tgCreds;
            _store.Write(all);
            return true;
        }

        public bool TryReadCredentials(out Credentials tgCreds, string upn)
        {
            return _store.Read().TryGetValue(upn.ToLowerInvariant(), out tgCreds);
        }

        /// <summary>
        /// Credentials stay valid for the trusted-device expiration period; 0 never expires.
        /// </summary>
        public bool IsCredentialsValid(Credentials tgCcreds, int expirationPeriod)
        {
            // A null entry is never valid. Otherwise, for example, CreatedAt on day 1 with a
            // period of 30 stays valid until day 31 in local time. The no-expiration constant
            // skips the date check entirely.
            return tgCcreds != null
                   && (expirationPeriod == AppConstants.TrustedDeviceNoExpirationValue
                       || tgCcreds.CreatedAt.AddDays(expirationPeriod) > DateTime.Now);
        }

        public bool TryDeleteCredentials(string upn)
        {
            var all = _store.Read();
            // The file is rewritten even when nothing was removed. The return value tells whether
            // the user had an entry.
            var removed = all.Remove(upn.ToLowerInvariant());
            _store.Write(all);
            return removed;
        }
    }
}

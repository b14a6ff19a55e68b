/*
 * Keeps the remembered sign-in, a per-user copy of every credentials set, and the installation id
 * together in one Store object, encrypted in a single file. Every getter reads the whole Store
 * from the file again, and every setter goes through Update, which reads, changes and writes back
 * the whole object, so nothing is cached between calls.
 */
using System;
using System.Collections.Generic;
using Application.Services;
using Application.Services.Credentials;
using Domain;

namespace FenleLio.WindowsConnector.Infrastructure
{
    /// <summary>
    /// The remembered credentials, the credentials of each user that signed in with them, and the
    /// installation id, kept encrypted in a file in the settings folder.
    /// </summary>
    public class CredentialsManager : ICredentialsManager
    {
        private readonly EncryptedFileStore<Store> _store;

        public CredentialsManager(string settingsFolder, IEncryption encryption)
        {
            _store = new EncryptedFileStore<Store>(System.IO.Path.Combine(settingsFolder, "credentials.dat"), encryption);
        }

        public bool CredentialsExists() => _store.Read().Remembered != null;

        public Credentials GetCredentials() => _store.Read().Remembered;

        public Credentials GetCredentialsForUser(string userName) =>
            _store.Read().Users.TryGetValue(userName, out var credentials) ? credentials : null;

        public void SetCredentials(Credentials credentials)
        {
            Update(store =>
            {
                store.Remembered = credentials;
                // Users is built here with keys that ignore case. Setting credentials for a user
                // name that is already present replaces that entry.
                store.Users[credentials.Username] = credentials;
            });
        }

        /// <summary>
        /// Only the remembered entry is cleared. The per-user copy in Users stays, so
        /// GetCredentialsForUser still returns it afterwards.
        /// </summary>
        public void RemoveCredentials() => Update(store => store.Remembered = null);

        public void SetInstallationId(string id) => Update(store => store.InstallationId = id);

        public string GetInstallationId() => _store.Read().InstallationId;

        /// <summary>
        /// Each change works on the Store as last written, and the whole object is written back.
        /// Fields the change leaves alone, such as InstallationId during SetCredentials, are
        /// therefore kept.
        /// </summary>
        private void Update(Action<Store> change)
        {
            var store = _store.Read();
            change(store);
            _store.Write(store);
        }

        public class Store
        {
            public string InstallationId { get; set; }
            public Credentials Remembered { get; set; }
            public Dictionary<string, Credentials> Users { get; set; } = new Dictionary<string, Credentials>(StringComparer.OrdinalIgnoreCase);
        }
    }
}

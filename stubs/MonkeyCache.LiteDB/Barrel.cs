// Stand-in for the MonkeyCache.LiteDB package (its Barrel class), which the package registry does not
// serve. Entries are JSON (Newtonsoft) with an expiry time, kept in a LiteDB file under the user's local
// application data folder + ApplicationId; a set EncryptionKey becomes the LiteDB file password.
using System;
using System.IO;
using LiteDB;
using Newtonsoft.Json;

namespace MonkeyCache.LiteDB
{
    public class Barrel
    {
        private static readonly Lazy<Barrel> instance = new Lazy<Barrel>(() => new Barrel());
        private readonly ILiteCollection<BsonDocument> _entries;

        private Barrel()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationId);
            Directory.CreateDirectory(folder);
            var connectionString = new ConnectionString
            {
                Filename = Path.Combine(folder, "Barrel.db"),
                Connection = ConnectionType.Shared
            };
            if (!string.IsNullOrEmpty(EncryptionKey))
            {
                connectionString.Password = EncryptionKey;
            }

            _entries = new LiteDatabase(connectionString).GetCollection<BsonDocument>("Entries");
        }

        public static string ApplicationId { get; set; } = string.Empty;
        public static string EncryptionKey { get; set; } = string.Empty;

        /// <summary>
        /// Created on first use, so ApplicationId and EncryptionKey must be set before.
        /// </summary>
        public static Barrel Current => instance.Value;

        public void Add<T>(string key, T data, TimeSpan expireIn)
        {
            _entries.Upsert(new BsonDocument
            {
                ["_id"] = key,
                ["Contents"] = JsonConvert.SerializeObject(data),
                ["ExpirationTicks"] = DateTime.UtcNow.Add(expireIn).Ticks
            });
        }

        public T Get<T>(string key)
        {
            var entry = _entries.FindById(key);
            return entry == null ? default : JsonConvert.DeserializeObject<T>(entry["Contents"].AsString);
        }

        public bool Exists(string key) => _entries.FindById(key) != null;

        /// <summary>
        /// A missing entry counts as expired.
        /// </summary>
        public bool IsExpired(string key)
        {
            var entry = _entries.FindById(key);
            return entry == null || entry["ExpirationTicks"].AsInt64 < DateTime.UtcNow.Ticks;
        }

        public void EmptyAll() => _entries.DeleteAll();

        public void EmptyExpired() => _entries.DeleteMany(Query.LT("ExpirationTicks", DateTime.UtcNow.Ticks));
    }
}

using System.IO;
using Application.Services;
using Newtonsoft.Json;

namespace FenleLio.WindowsConnector.Infrastructure
{
    /// <summary>
    /// Keeps one object as encrypted JSON in a file; a missing or unreadable file reads as a new
    /// object.
    /// </summary>
    public class EncryptedFileStore<T> where T : new()
    {
        private readonly string _filePath;
        private readonly IEncryption _encryption;

        public EncryptedFileStore(string filePath, IEncryption encryption)
        {
            _filePath = filePath;
            _encryption = encryption;
        }

        public T Read()
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(_encryption.DecryptString(File.ReadAllText(_filePath))) ?? new T();
            }
            catch (System.Exception)
            {
                return new T();
            }
        }

        public void Write(T value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            File.WriteAllText(_filePath, _encryption.EncryptString(JsonConvert.SerializeObject(value)));
        }
    }
}

using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Application.Services;

namespace FenleLio.WindowsConnector.Infrastructure
{
    /// <summary>
    /// AES-256-CBC with a SHA-256 of the key text as the key and a random IV written before the
    /// cipher text. Without a key, the key is bound to this machine and its user, so data written
    /// on one device cannot be read on another.
    /// </summary>
    public class AesEncryption : IEncryption
    {
        private static readonly string DeviceKey = Environment.MachineName + "\\" + Environment.UserName;

        public string EncryptString(string text) => EncryptString(text, DeviceKey);

        public string EncryptString(string input, string key) =>
            Convert.ToBase64String(EncryptData(Encoding.UTF8.GetBytes(input), key));

        public string DecryptString(string cipherText) => DecryptString(cipherText, DeviceKey);

        public string DecryptString(string encryptedData, string key) =>
            Encoding.UTF8.GetString(DecryptData(Convert.FromBase64String(encryptedData), key));

        public byte[] EncryptData(byte[] inputData, string key)
        {
            using var aes = CreateAes(key);
            aes.GenerateIV();
            using var encryptor = aes.CreateEncryptor();
            var cipher = encryptor.TransformFinalBlock(inputData, 0, inputData.Length);
            var result = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(result, 0);
            cipher.CopyTo(result, aes.IV.Length);
            return result;
        }

        public byte[] DecryptData(byte[] encryptedData, string key)
        {
            using var aes = CreateAes(key);
            aes.IV = encryptedData.AsSpan(0, 16).ToArray();
            using var decryptor = aes.CreateDecryptor();
            return decryptor.TransformFinalBlock(encryptedData, 16, encryptedData.Length - 16);
        }

        private static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return aes;
        }
    }
}

using System;
using System.Security.Cryptography;
using System.Text;
using FenleLio.Connector.Common.Dto;
using Newtonsoft.Json;

namespace FenleLio.Connector.Common.Services
{
    public class TgCredentialsDecryptionService
    {
        private const int IV_LENGTH = 16;

        /// <summary>
        /// The cipher is Base64 of IV[16] followed by the AES-CBC ciphertext of the credentials JSON;
        /// the AES key is the UTF8 bytes of the key. A wrong key throws.
        /// </summary>
        public ConnectionCredentials Decrypt(string cipher, string key)
        {
            var data = Convert.FromBase64String(cipher);

            using (var aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                var plain = aes.DecryptCbc(data.AsSpan(IV_LENGTH), data.AsSpan(0, IV_LENGTH));
                return JsonConvert.DeserializeObject<ConnectionCredentials>(Encoding.UTF8.GetString(plain));
            }
        }
    }
}

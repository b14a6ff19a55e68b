using System;
using System.Security.Cryptography;
using System.Text;
using Application.Dto;

namespace Application.Services
{
    /// <summary>
    /// Hybrid encryption for data sent to the server: a fresh AES-256-CBC key and IV encrypt the
    /// data, and the AES key is sealed with the server's RSA public key (OAEP SHA-256).
    /// </summary>
    public static class HybridEncryptionService
    {
        private const string PublicKeyPem =
            "-----BEGIN PUBLIC KEY-----\n" +
            "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAwfFK+8ktZYLYcKE2taNY\n" +
            "tqDERFa4oR/3Jc+lL3DnPC4qHRU1QhOUYukcHCVlYzVHli6EEMmN13SvJHVhkl5N\n" +
            "fLxdgULhaU0pPHdGAnPcF1GQEYA76Mwes7IJUlCoW/M9rGD9mTB+Ou0N/kYJMYDj\n" +
            "AoQIfFvVqE7KsF6l7LfMG2o8auZ2Wp1PjoKcEniKkNYigylLPatoSMhaMnDD33iN\n" +
            "DR/Q5nCmP++Zi6MyiqAiHWujkR6eTDbexW0wWdcrbF9axMFYLb4ijdKlBFeRx3ur\n" +
            "6IpND8JaWGudbDNUzz7fO/QlSxKLUHzxwgxFZvok68Sb8CFU4u/UC0SwqEqEanY6\n" +
            "ywIDAQAB\n" +
            "-----END PUBLIC KEY-----\n";

        public static HybridEncryptedData EncryptData(string data)
        {
            using var aes = Aes.Create();
            aes.KeySize = 256;
            aes.GenerateKey();
            aes.GenerateIV();
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(data), aes.IV, PaddingMode.PKCS7);

            using var rsa = RSA.Create();
            rsa.ImportFromPem(PublicKeyPem);

            return new HybridEncryptedData
            {
                Data = Convert.ToBase64String(cipher),
                Key = Convert.ToBase64String(rsa.Encrypt(aes.Key, RSAEncryptionPadding.OaepSHA256)),
                Iv = Convert.ToBase64String(aes.IV)
            };
        }
    }
}

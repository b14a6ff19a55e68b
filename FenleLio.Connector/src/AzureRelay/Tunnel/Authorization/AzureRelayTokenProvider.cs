/*
 * Builds an Azure Relay Shared Access Signature token that expires one hour from now. GetSasToken
 * takes the expiry from GetExpiry, signs the encoded URI and expiry with HMAC-SHA256 keyed by the
 * key's UTF-8 bytes, then formats the token string.
 */
namespace FenleLio.Connector.AzureRelay.Tunnel.Authorization
{
    using System;
    using System.Globalization;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>Utility functions related to the Azure Relay.</summary>
    public static class AzureRelayTokenProvider
    {
        public static string GetSasToken(string resourceUri, string keyName, string key)
        {
            string expiry = GetExpiry();
            // The signed text and the sr field use the same URL-encoded URI, so they match.
            string stringToSign = WebUtility.UrlEncode(resourceUri) + "\n" + expiry;
            using HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key));
            string signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign)));
            // The Base64 signature is URL-encoded because it may contain '+', '/' or '='.
            return string.Format(CultureInfo.InvariantCulture, 
                "SharedAccessSignature sr={0}&sig={1}&se={2}&skn={3}", 
                WebUtility.UrlEncode(resourceUri), 
                WebUtility.UrlEncode(signature), 
                expiry, 
                keyName);
        }

        private static string GetExpiry()
        {
            // Unix seconds plus 3600: at 1700000000 seconds the expiry is "1700003600".
            TimeSpan sinceEpoch = DateTime.UtcNow - new DateTime(1970, 1, 1);
            return Convert.ToString((int) sinceEpoch.TotalSeconds + 3600);
        }
    }
}

/*
 * Fetches a connection's credentials over HTTP and decrypts them. One GET goes to the host's
 * connector credentials endpoint. The response body is then handed, with the caller's key, to
 * TgCredentialsDecryptionService.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using FenleLio.Connector.Common.Dto;
using FenleLio.Connector.Common.Exceptions;
using FenleLio.Connector.Common.Interfaces;

namespace FenleLio.Connector.Common.Services
{
    public class CredentialsReceiver : ICredentialsReceiver
    {
        private readonly HttpClient _httpClient;
        private readonly TgCredentialsDecryptionService _decryptionService;

        public CredentialsReceiver(HttpClient httpClient, TgCredentialsDecryptionService decryptionService)
        {
            _httpClient = httpClient;
            _decryptionService = decryptionService;
        }

        /// <summary>
        /// Fetches the encrypted credentials of the connection from the web site host and decrypts
        /// them; a failed fetch throws CredentialsReceiveException.
        /// </summary>
        public async Task<ConnectionCredentials> ReceiveCredentialsAsync(string host, string connectionId, string decryptionKey)
        {
            HttpResponseMessage response;
            string content;
            try
            {
                // The id is escaped so that reserved characters stay inside one path segment. The
                // host is used exactly as given, with no slash added or removed.
                response = await _httpClient.GetAsync($"{host}/api/connectors/credentials/{Uri.EscapeDataString(connectionId)}");
                content = await response.Content.ReadAsStringAsync();
            }
            catch (Exception exception)
            {
                throw new CredentialsReceiveException("Couldn't receive connection credentials", exception);
            }

            // The body has already been read when the status is checked. A failure reports both
            // the code and its name, for example "404 NotFound".
            if (!response.IsSuccessStatusCode)
            {
                throw new CredentialsReceiveException(
                    $"Couldn't receive connection credentials: {(int)response.StatusCode} {response.StatusCode}");
            }

            // Decryption errors are not wrapped and reach the caller exactly as thrown.
            return _decryptionService.Decrypt(content, decryptionKey);
        }
    }
}

/*
 * Makes two calls over TgHttpClient: it reads RDP application parameters from a connector host
 * named per call, and it posts RDP file content to a signing service. The parameters call builds
 * an absolute https URL from baseUrl and returns null on a non-success status. The signing call
 * throws ApiResponseException carrying the response body.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Application.Dto;
using Common.Network;
using Common.Exceptions;
using Newtonsoft.Json;

namespace Application.Services.RdpSessionConfigurationApi
{
    public class RdpSessionConfigurationApiService : IRdpSessionConfigurationApiService
    {
        private readonly TgHttpClient _httpClient;

        public RdpSessionConfigurationApiService(TgHttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<RdpApplicationParametersDto> GetApplicationParametersAsync(
            string baseUrl,
            Guid machineId,
            string applicationName)
        {
            string machineIdParam = $"?machineId={machineId}";
            // UrlEncode turns spaces into '+', so "Word Pad" becomes "&appName=Word+Pad"; a null
            // name gives an empty appName value.
            string applicationNameParam = "&appName=" + HttpUtility.UrlEncode(applicationName);

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"https://{baseUrl}/api/connectors/appparams{machineIdParam}{applicationNameParam}");
            var response = await _httpClient.SendAsync(requestMessage).ConfigureAwait(false);
            // The body is read before the status check and is discarded when the call fails.
            var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<RdpApplicationParametersDto>(result);
        }

        public async Task<string> SignRdpFileContent(string rdpContent, string signingKey)
        {
            // Signing goes to the configured RdpSigningUrl, else to this fixed host, whatever baseUrl other calls use.
            var url = new Uri(string.IsNullOrEmpty(AppSettings.RdpSigningUrl) ? "https://rdp-sign.example/api/SignRdpContent/SignContent" : AppSettings.RdpSigningUrl);

            var requestObject = new HttpRequestMessage(HttpMethod.Post, url);

            // Serialized as {"signingKey":"…","content":"…"}.
            var requestBody = new { signingKey, content = rdpContent };
            var content = JsonConvert.SerializeObject(requestBody);
            requestObject.Content = new StringContent(content, Encoding.UTF8, "application/json");

            var response = await _httpClient.SendAsync(requestObject).ConfigureAwait(false);
            var signedContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw new ApiResponseException(response.StatusCode, signedContent);
            }

            // The response is expected to be a JSON string literal; deserializing it strips the
            // quotes and unescapes the signed content.
            return JsonConvert.DeserializeObject<string>(signedContent);
        }

    }

}

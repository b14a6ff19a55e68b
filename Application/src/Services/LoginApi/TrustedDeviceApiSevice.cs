/*
 * Calls the trusted-device endpoints to log a user in with hybrid-encrypted device data and to
 * read or store the trusted device id. Each call sends one request through the shared client and
 * reads the body as text before branching on the status code. Failures either throw typed
 * exceptions or are logged as warnings under the "Trusted Device" logger and mapped to null or
 * false.
 */
namespace Application.Services.LoginApi
{
    using System;
    using System.Net;
    using System.Net.Http;
    using Common.Exceptions;
    using Common.Network;
    using Dto;
    using Helpers;
    using NLog;
    using Domain.Shortcut;
    using Newtonsoft.Json;
    using System.Threading.Tasks;

    public sealed class TrustedDeviceApiSevice : ITrustedDeviceApiSevice
    {
        private static readonly Logger Logger = LogManager.GetLogger("Trusted Device");

        private readonly HttpClientProvider _httpClientProvider;

        public TrustedDeviceApiSevice(HttpClientProvider clientProvider)
        {
            _httpClientProvider = clientProvider;
        }

        public async Task<LoginResultDto> AuthenticateUserWithTrustedDeviceAsync(string username, HybridEncryptedData encryptedData)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/auth/AuthenticateWithTrustedDevice");
            request.Content = new { username, encryptedData }.ToJsonContent();

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);
            var jsonString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<LoginResultDto>(jsonString);
            }

            // A 406 becomes OperationCanceledException and a 409 becomes PasswordExpiredException
            // carrying the raw body, so callers can catch each of them apart. Every other failure
            // falls through to an ApiResponseException built from the reason phrase rather than
            // the body.
            switch (response.StatusCode)
            {
                case HttpStatusCode.NotAcceptable:
                    throw new OperationCanceledException();

                case HttpStatusCode.Conflict:
                    throw new PasswordExpiredException(jsonString);
            }

            throw new ApiResponseException(response.StatusCode, response.ReasonPhrase);
        }

        public async Task<TrustedDeviceDto> GetTrustedDeviceIdAsync()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "/api/auth/TrustedDeviceId");
            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);
            var jsonString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // The 400 check comes before the success check and throws with the body's JSON string
            // as its message. Other non-success statuses are not thrown; they are logged with the
            // raw body and give null.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                throw new ApiResponseException(response.StatusCode, JsonConvert.DeserializeObject<string>(jsonString));
            }

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<TrustedDeviceDto>(jsonString);
            }

            LogHelper.LogWarn(Logger, "GetTrustedDevice", jsonString);
            return null;
        }

        public async Task<bool> SetTrustedDeviceIdAsync(string currentDeviceId)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/auth/TrustedDeviceId");
            request.Content = new { id = currentDeviceId }.ToJsonContent();

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);
            var jsonString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // A 400 body is a JSON string; other error bodies are only logged below. The
                // Content null check sits after the body was already read, so it does not guard
                // the read above.
                var error = JsonConvert.DeserializeObject<string>(jsonString);
                throw new ApiResponseException(response.StatusCode, response.Content != null ? error : string.Empty);
            }

            if (response.IsSuccessStatusCode)
            {
                // The success body is parsed as a JSON boolean, so the server's own true or false
                // is returned. A failure other than 400 is logged and reported as false.
                return JsonConvert.DeserializeObject<bool>(jsonString);
            }

            LogHelper.LogWarn(Logger, "SetTrustedDevice", jsonString);
            return false;
        }
    }
}

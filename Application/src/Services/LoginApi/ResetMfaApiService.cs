/*
 * Calls the MFA reset endpoints of the remote API through the shared HttpClientProvider.
 * ResetMfaAsync posts a DTO as JSON, and VerifyPhoneNumberAsync posts the trailing phone digits as
 * a form field and returns the server's string. In this class, 405 signals an exceeded attempt
 * limit, rather than the 403 the password service uses, and 409 signals too many verification-code
 * attempts.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Application.Dto;
using Common.Exceptions;
using Common.Network;
using Newtonsoft.Json;

namespace Application.Services.LoginApi
{
    public sealed class ResetMfaApiService :IResetMfaApiService
    {
        private readonly HttpClientProvider _httpClientProvider;
        public ResetMfaApiService(HttpClientProvider clientProvider)
        {
            _httpClientProvider = clientProvider;
        }

        /// <summary>
        /// Posts the whole ResetMfaDto as a JSON body, and returns normally only on a success
        /// status.
        /// </summary>
        public async Task ResetMfaAsync(ResetMfaDto resetMfaRequest)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/auth/mfa/ResetWithPin")
            {
                Content = resetMfaRequest.ToJsonContent()
            };

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return;
            }

            if (response.StatusCode == HttpStatusCode.MethodNotAllowed)
            {
                // The body is read only after the status check, so a success never reads it.
                var exceptionMessage = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                throw new AttemptsLimitExceededException(exceptionMessage);
            }

            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            // Other failures expect a JSON string body, which becomes the message of the
            // ApiResponseException.
            var apiMessageRes = JsonConvert.DeserializeObject<string>(responseContent);
            throw new ApiResponseException(response.StatusCode, apiMessageRes);
        }

        public async Task<string> VerifyPhoneNumberAsync(string phoneNumberLastDigits)
        {
            var requestContent = new FormUrlEncodedContent(
                new Dictionary<string, string>
                {
                    ["phoneNumberLastDigits"] = phoneNumberLastDigits
                });

            // The path has no leading slash, so it resolves relative to any path in the client's
            // BaseAddress, unlike "/api/auth/mfa/ResetWithPin" above.
            var request = new HttpRequestMessage(HttpMethod.Post, "api/auth/mfa/VerifyPhoneNumber")
            {
                Content = requestContent
            };

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            // The body is parsed as a string for every status, serving as the result on success
            // and as the message on failure.
            var responseOrExceptionMessage = JsonConvert.DeserializeObject<string>(responseContent);

            if (response.IsSuccessStatusCode)
            {
                return responseOrExceptionMessage;
            }

            switch (response.StatusCode)
            {
                case HttpStatusCode.MethodNotAllowed:
                    throw new AttemptsLimitExceededException(responseOrExceptionMessage);
                case HttpStatusCode.Conflict:
                    throw new VerificationCodeAttemptsExceededException(responseOrExceptionMessage);
                default:
                    throw new ApiResponseException(response.StatusCode, responseOrExceptionMessage);
            }
        }
    }
}

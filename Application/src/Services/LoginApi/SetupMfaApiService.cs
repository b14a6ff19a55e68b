/*
 * Wraps the API calls behind MFA setup: loading the country list, requesting verification codes by
 * email or text message, saving the chosen MFA settings and checking an SMS PIN. Each method sends
 * one request through the shared client from HttpClientProvider. Code requests turn a 409 into
 * VerificationCodeAttemptsExceededException and other failures into ApiResponseException carrying
 * the server's message. The two POST methods report a 400 as false and throw on any other failure.
 */
namespace Application.Services.LoginApi
{
    using System;
    using System.Net;
    using System.Net.Http;
    using Common.Exceptions;
    using Common.Network;
    using Dto;
    using Models;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;

    public sealed class SetupMfaApiService : ISetupMfaApiService
    {
        private readonly HttpClientProvider _httpClientProvider;

        public SetupMfaApiService(HttpClientProvider clientProvider)
        {
            _httpClientProvider = clientProvider;
        }

        public async Task<Dictionary<string, CountryDto>> GetCountriesListAsync()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "/api/Countries");

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                // The body is first read as a generic JSON value, turned back into text, and then
                // deserialized as a country map keyed by string. A failure status gives an empty
                // map rather than an exception.
                var serializer = JsonSerializer.CreateDefault();
                var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                var data = serializer.Deserialize(new JsonTextReader(new StreamReader(stream)));
                return JsonConvert.DeserializeObject<Dictionary<string, CountryDto>>(data?.ToString() ?? string.Empty);
            }

            return new Dictionary<string, CountryDto>();
        }

        public async Task<MfaVerificationCodeDto> RequestVerificationCodeByEmailAsync(string userEmail, Guid userId)
        {
            // The email is escaped, so '+' or '&' in the address reach the server unchanged.
            var request = new HttpRequestMessage(HttpMethod.Get, $"api/auth/mfa/RequestVerificationCodeByEmail?emailAddress={Uri.EscapeDataString(userEmail)}&userId={userId}");
            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);
            var jsonString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<MfaVerificationCodeDto>(jsonString);
            }

            // The error body is expected to be a single JSON string, and it becomes the exception
            // message.
            var apiErrorMessage = JsonConvert.DeserializeObject<string>(jsonString);
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                throw new VerificationCodeAttemptsExceededException(apiErrorMessage);
            }

            throw new ApiResponseException(response.StatusCode, apiErrorMessage);
        }

        /// <summary>
        /// Forwards with isMfaSetup set to true, so callers outside setup must use the
        /// four-argument overload.
        /// </summary>
        public async Task<MfaVerificationCodeDto> RequestVerificationCodeByTextMessageAsync(string phoneNumber, int dialCode, Guid userId)
        {
            return await RequestVerificationCodeByTextMessageAsync(phoneNumber, dialCode, true, userId);
        }

        public async Task<MfaVerificationCodeDto> RequestVerificationCodeByTextMessageAsync(string phoneNumber, int dialCode, bool isMfaSetup, Guid userId)
        {
            // Values are interpolated as they are, so a bool appears as True or False. For
            // example, dial code 44 during setup gives ...&code=44&isMfaSetup=True&userId=....
            var request = new HttpRequestMessage(HttpMethod.Get, $"api/auth/mfa/RequestVerificationCodeByTextMessage?toPhone={phoneNumber}&code={dialCode}&isMfaSetup={isMfaSetup}&userId={userId}");
            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);
            var jsonString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<MfaVerificationCodeDto>(jsonString);
            }

            var apiErrorMessage = JsonConvert.DeserializeObject<string>(jsonString);
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                throw new VerificationCodeAttemptsExceededException(apiErrorMessage);
            }

            throw new ApiResponseException(response.StatusCode, apiErrorMessage);
        }

        public async Task<bool> SendNewMfaAsync(MfaDataDto data)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/auth/mfa/SetMfa");
            request.Content = data.ToJsonContent();
            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);
            // A 400 yields false. Any other failure status makes EnsureSuccessStatusCode throw
            // HttpRequestException, and only success returns true.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                return false;
            }

            response.EnsureSuccessStatusCode();
            return true;
        }

        public async Task<bool> VerifySmsPinAsync(SmsVerificationDto verificationModel)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/auth/mfa/VerifySms");
            request.Content = verificationModel.ToJsonContent();
            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);
            // Same contract as SendNewMfaAsync: false on a 400, an exception on other failures,
            // and true on success.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                return false;
            }

            response.EnsureSuccessStatusCode();
            return true;
        }
    }
}

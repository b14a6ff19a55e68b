/*
 * Calls the password-reset and password-change endpoints of the remote API. The calls cover
 * fetching reset options for a user id, verifying an MFA code, trading the last four phone digits
 * for a string that the SMS-code check takes as smsHash, verifying that SMS code, sending a reset
 * email, and changing, resetting or skipping phone setup. Each method posts a form body or query
 * string through the shared HttpClientProvider. It returns on success and otherwise reads the
 * error body as a JSON string used as the exception message. Status codes map to specific
 * exceptions: 403 to AttemptsLimitExceededException, 406 to a communication or input exception
 * depending on the call, 409 to VerificationCodeAttemptsExceededException, and anything else to
 * ApiResponseException.
 */
using System;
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
    public sealed class PasswordManagementApiService : IPasswordManagementApiService
    {
        /// <summary>
        /// Source of the HttpClient for every call. The service stores no other state.
        /// </summary>
        private readonly HttpClientProvider _httpClientProvider;

        public PasswordManagementApiService(HttpClientProvider clientProvider)
        {
            _httpClientProvider = clientProvider;
        }

        /// <summary>
        /// Fetches the reset options for the user by a GET with the id in the query string, and
        /// returns them parsed from the success body.
        /// </summary>
        public async Task<ResetPasswordOptionsDto> GetResetPasswordOptionsAsync(Guid userId)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, $"/api/adPasswordReset/ForgotPassword?userId={userId}");
            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);
            // The body is read for every status, because the failure branches need it as the
            // message.
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<ResetPasswordOptionsDto>(responseContent);
            }

            // Error bodies are expected to be a JSON string. For example, "\"Try later\"" becomes
            // Try later, and an empty body gives a null message.
            var exceptionMessage = JsonConvert.DeserializeObject<string>(responseContent);

            switch (response.StatusCode)
            {
                case HttpStatusCode.Forbidden:
                    throw new AttemptsLimitExceededException(exceptionMessage);
                case HttpStatusCode.NotAcceptable:
                    throw new SentryCommunicationException(exceptionMessage);
                default:
                    throw new ApiResponseException(response.StatusCode, exceptionMessage);
            }
        }

        /// <summary>
        /// Posts the user id and MFA code. Completing without an exception means the code was
        /// accepted, so the method returns nothing.
        /// </summary>
        public async Task ValidateResetPasswordMfaCodeAsync(Guid userId, string mfaCode)
        {
            var requestContent = new FormUrlEncodedContent(
                new Dictionary<string, string>
                {
                    ["userId"] = userId.ToString(),
                    ["mfaCode"] = mfaCode
                });

            var request = new HttpRequestMessage(HttpMethod.Post, "/api/adPasswordReset/VerifyMfaCode") { Content = requestContent };

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return;
            }

            // Only failures reach this point, so the body is read and parsed only when the code
            // was rejected.
            var exceptionMessage = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));

            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                throw new AttemptsLimitExceededException(exceptionMessage);
            }

            throw new ApiResponseException(response.StatusCode, exceptionMessage);
        }

        /// <summary>
        /// Posts the user id with the last four phone digits and returns the success body as a
        /// string. ValidateResetPasswordSmsCodeAsync posts a string under smsHash unchanged.
        /// </summary>
        public async Task<string> GetResetPasswordSmsHashByLastFourPhoneDigitsAsync(Guid userId, string lastFourPhoneDigits)
        {
            var requestContent = new FormUrlEncodedContent(
                new Dictionary<string, string>
                {
                    ["userId"] = userId.ToString(),
                    ["lastFour"] = lastFourPhoneDigits
                });

            var request = new HttpRequestMessage(HttpMethod.Post, "/api/AdPasswordReset/VerifyLastFourDigits") { Content = requestContent };

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            // The body is parsed before the status check, so one string serves as the return value
            // on success and as the exception message on failure.
            var responseOrExceptionMessage = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));

            if (response.IsSuccessStatusCode)
            {
                return responseOrExceptionMessage;
            }

            switch (response.StatusCode)
            {
                case HttpStatusCode.Forbidden:
                    throw new AttemptsLimitExceededException(responseOrExceptionMessage);
                case HttpStatusCode.NotAcceptable:
                    // Here 406 means the digits were not accepted as input. In
                    // GetResetPasswordOptionsAsync and ResetPasswordAsync the same status maps to
                    // SentryCommunicationException instead.
                    throw new NotValidUserInputException(responseOrExceptionMessage);
                case HttpStatusCode.Conflict:
                    throw new VerificationCodeAttemptsExceededException(responseOrExceptionMessage);
                default:
                    throw new ApiResponseException(response.StatusCode, responseOrExceptionMessage);
            }
        }

        /// <summary>
        /// Posts the smsHash string back together with the user's code, so the server receives both
        /// values in one request.
        /// </summary>
        public async Task ValidateResetPasswordSmsCodeAsync(Guid userId, string smsHash, string smsCode)
        {
            var requestContent = new FormUrlEncodedContent(
                new Dictionary<string, string>
                {
                    ["userId"] = userId.ToString(),
                    ["smsHash"] = smsHash,
                    ["smsCode"] = smsCode
                });

            var request = new HttpRequestMessage(HttpMethod.Post, "/api/AdPasswordReset/VerifySmsCode") { Content = requestContent };

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return;
            }

            var exceptionMessage = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));

            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                throw new AttemptsLimitExceededException(exceptionMessage);
            }

            throw new ApiResponseException(response.StatusCode, exceptionMessage);
        }

        /// <summary>
        /// Posts the user id and passes isBranded in the query string. Because bool formats as True
        /// or False, the URL ends in isBranded=True or isBranded=False.
        /// </summary>
        public async Task SendResetPasswordEmailAsync(Guid userId, bool isBranded = false)
        {
            var requestContent = new FormUrlEncodedContent(
                new Dictionary<string, string>
                {
                    [string.Empty] = userId.ToString()
                });

            var request = new HttpRequestMessage(HttpMethod.Post, $"/api/AdPasswordReset/SendResetEmail?isBranded={isBranded}") { Content = requestContent };

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return;
            }

            var exceptionMessage = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));

            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                throw new AttemptsLimitExceededException(exceptionMessage);
            }

            throw new ApiResponseException(response.StatusCode, exceptionMessage);
        }

        /// <summary>
        /// Posts the new password before the old one in the form body. Every failure status,
        /// including 403, becomes an ApiResponseException carrying the server's message.
        /// </summary>
        public async Task ChangePasswordAsync(Guid userId, string oldPassword, string newPassword)
        {
            var requestContent = new FormUrlEncodedContent(
                new Dictionary<string, string>
                {
                    ["userId"] = userId.ToString(),
                    ["newPassword"] = newPassword,
                    ["oldPassword"] = oldPassword
                });

            var request = new HttpRequestMessage(HttpMethod.Post, "/api/AdPasswordReset/ChangePassword") { Content = requestContent };

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return;
            }

            var exceptionMessage = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            throw new ApiResponseException(response.StatusCode, exceptionMessage);
        }

        /// <summary>
        /// Posts the user id and new password and returns the success body parsed as a string. On
        /// failure, the same parsed string is the exception message.
        /// </summary>
        public async Task<string> ResetPasswordAsync(Guid userId, string password)
        {
            var requestContent = new FormUrlEncodedContent(
                new Dictionary<string, string>
                {
                    ["userId"] = userId.ToString(),
                    ["password"] = password
                });

            var request = new HttpRequestMessage(HttpMethod.Post, "/api/AdPasswordReset/ResetPassword") { Content = requestContent };

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            var responseText = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));

            if (response.IsSuccessStatusCode)
            {
                return responseText;
            }

            switch (response.StatusCode)
            {
                case HttpStatusCode.Forbidden:
                    throw new AttemptsLimitExceededException(responseText);
                case HttpStatusCode.NotAcceptable:
                    throw new SentryCommunicationException(responseText);
                default:
                    throw new ApiResponseException(response.StatusCode, responseText);
            }
        }

        /// <summary>
        /// Sends a POST with no body and no arguments, so it identifies no user itself. Any failure
        /// becomes an ApiResponseException with the server's message.
        /// </summary>
        public async Task SkipForeverPhoneSetupForPasswordReset()
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/auth/mfa/SkipSetupPhoneForPasswordReset");
            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return;
            }

            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var exceptionMessage = JsonConvert.DeserializeObject<string>(responseContent);

            throw new ApiResponseException(response.StatusCode, exceptionMessage);
        }
    }
}

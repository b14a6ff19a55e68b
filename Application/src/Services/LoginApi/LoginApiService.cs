/*
 * Wraps the login endpoints of a remote HTTP API in async methods. Each method builds one request,
 * sends it through the client held by the shared HttpClientProvider, and turns the reply into a
 * DTO, a bool or an exception. Credentials and the sign-in check go as form-encoded bodies, the
 * Azure AD call as a JSON body, and identifiers as query strings. A success status is parsed from
 * JSON, while a failure is mapped from its status code onto a domain exception, with
 * ApiResponseException as the fallback. The class keeps no per-call state, so it imposes no order
 * of calls itself.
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
using static Common.Resources;

namespace Application.Services.LoginApi
{
    public class LoginApiService : ILoginApiService
    {
        /// <summary>
        /// Supplies the HttpClient through its Client property, which every method reads at send
        /// time. This is the only state the service holds.
        /// </summary>
        private readonly HttpClientProvider _httpClientProvider;

        public LoginApiService(HttpClientProvider clientProvider)
        {
            _httpClientProvider = clientProvider;
        }

        /// <summary>
        /// Posts the login as the form field domainusername and returns the parsed validation
        /// result. A 400 becomes a LoginException, a 403 a LimitedAccessException, and any other
        /// failure an ApiResponseException.
        /// </summary>
        public async Task<SigninValidationResultDto> PerformSignInValidationAsync(string userLogin)
        {
            var requestContent = new FormUrlEncodedContent(
                new Dictionary<string, string>
                {
                    ["domainusername"] = userLogin,
                });

            var request = new HttpRequestMessage(HttpMethod.Post, "/api/auth/performsigninvalidation") { Content = requestContent };

            // ConfigureAwait(false) lets the continuation run on any thread rather than the
            // caller's context, here and in every method below.
            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);
            // The body is read before the status is checked, so it is read even for failures,
            // although only the success branch uses it.
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<SigninValidationResultDto>(responseContent);
            }

            switch (response.StatusCode)
            {
                case HttpStatusCode.BadRequest:
                    // The caller receives a generic login message, and the rejected login is kept
                    // only in the inner exception's text.
                    throw new LoginException("Invalid login email address.", new SigninValidationException("Could not validate email address: " + userLogin));
                case HttpStatusCode.Forbidden:
                    throw new LimitedAccessException(ExceptionMessage_BlockedAccountFromLogin);
                default:
                    throw new ApiResponseException(response.StatusCode, response.ReasonPhrase);
            }
        }

        /// <summary>
        /// Sends user name, password and MFA pin as one form body, so all three fields are sent on
        /// every call, and returns the parsed login result.
        /// </summary>
        public async Task<LoginResultDto> AuthenticateUserAsync(string userName, string password, string mfaPin)
        {
            var requestContent = new FormUrlEncodedContent(
                new Dictionary<string, string>
                {
                    ["username"] = userName,
                    ["password"] = password,
                    ["mfapin"] = mfaPin
                });

            var request = new HttpRequestMessage(HttpMethod.Post, "/api/auth/authenticateuser") { Content = requestContent };

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<LoginResultDto>(responseContent);
            }

            switch (response.StatusCode)
            {
                case HttpStatusCode.Forbidden:
                    throw new LimitedAccessException(ExceptionMessage_BlockedAccountFromLogin);
                case HttpStatusCode.Conflict:
                    // The raw body is passed on as-is, unlike the success path, which parses it as
                    // JSON.
                    throw new PasswordExpiredException(responseContent);
                default:
                    throw new ApiResponseException(response.StatusCode, response.ReasonPhrase);
            }
        }

        /// <summary>
        /// Sends the user name together with the HybridEncryptedData token as one JSON object built
        /// from an anonymous type. Its two properties take the variable names userName and token.
        /// </summary>
        public async Task<LoginResultDto> AzureAdUserAuthenticateAsync(string userName, HybridEncryptedData token)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/auth/AzureAdAuthenticate");
            request.Content = new
            {
                userName,
                token
            }.ToJsonContent();
            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);
            // The body is read only on success. On failure the exception carries just the status
            // and reason phrase, whatever the server sent.
            if (response.IsSuccessStatusCode)
            {
                var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<LoginResultDto>(responseContent);
            }
            throw new ApiResponseException(response.StatusCode, response.ReasonPhrase);
        }

        public async Task<bool> LogoutAsync()
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/auth/logout");

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // The success body must be a JSON boolean, for example true, which is returned as
                // the logout result.
                return JsonConvert.DeserializeObject<bool>(responseContent);
            }

            throw new ApiResponseException(response.StatusCode, response.ReasonPhrase);
        }

        public async Task RequestMfaCodeAsync(Guid userId)
        {
            // The Guid is formatted with its default hyphenated form, which needs no URL escaping.
            var uri = $"/api/auth/RequestMfaCode?userId={userId}";

            var request = new HttpRequestMessage(HttpMethod.Get, uri);

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return;
            }

            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // Parsed dynamically because the error body's shape depends on the status: an object
            // with errorMessage and seconds for 403, an object with message for others, a JSON
            // string for 409. An empty or non-JSON body gives the status and reason phrase.
            dynamic content;
            try
            {
                content = JsonConvert.DeserializeObject<dynamic>(responseContent);
            }
            catch (JsonReaderException)
            {
                content = null;
            }

            if (content == null)
            {
                throw new ApiResponseException(response.StatusCode, response.ReasonPhrase);
            }

            switch (response.StatusCode)
            {
                case HttpStatusCode.Forbidden:
                    var waitMessageString = (string)content.errorMessage;
                    // For example, a 403 body of {"errorMessage":"Wait","seconds":30} throws
                    // RapidRequestException with "Wait" and 30.
                    var waitSecondsInt = Convert.ToInt32(content.seconds);
                    throw new RapidRequestException(waitMessageString, waitSecondsInt);
                case HttpStatusCode.Conflict:
                    // The body is parsed a second time as a plain string, so a 409 body of
                    // "\"Locked\"" gives the message Locked without quotes.
                    var exceptionMessage = JsonConvert.DeserializeObject<string>(responseContent);
                    throw new VerificationCodeAttemptsExceededException(exceptionMessage);
                default:
                    // If the error object has no message member, the reason phrase is used
                    // instead.
                    var errorMessageString = (string)(content.message ?? response.ReasonPhrase);
                    throw new ApiResponseException(response.StatusCode, errorMessageString);
            }
        }

        public async Task<UserInfoDto> GetUserInfoAsync()
        {
            // The path has no leading slash. Against a BaseAddress that has a path, it resolves
            // beneath that path, while the "/api/..." paths elsewhere resolve from the host root.
            const string uri = "api/Account/GetInitialUserData";

            var request = new HttpRequestMessage(HttpMethod.Get, uri);

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw new ApiResponseException(response.StatusCode, response.ReasonPhrase);
            }

            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            return JsonConvert.DeserializeObject<UserInfoDto>(content);
        }

        public async Task<bool> CheckIfMfaSetupWithTGAuthenticatorAsync(string userEmail)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "/api/auth/mfa/IsTgAuthenticator?email=" + Uri.EscapeDataString(userEmail));

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            if(response.IsSuccessStatusCode)
            {
                var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<bool>(responseContent);
            }
            else
            {
                // Any non-success status returns true instead of throwing. Callers therefore see
                // the same result as a server answer of true.
                return true;
            }
        }
    }
}

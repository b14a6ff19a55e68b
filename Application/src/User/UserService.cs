/*
 * Runs the user sign-in flows against the login API and stores their results in the
 * ApplicationContext singleton: password and MFA login, Azure AD login, trusted device login,
 * sign-in validation, logout and licence acceptance. The password and Azure AD authentication
 * results pass through HandleAuthenticationResults, which turns errors into exceptions before any
 * context state is written. PerformSigninValidationAsync fills the context with account settings,
 * and LoginUserAsync reads the role from it, so validation is expected to run first.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Application.Context;
using Application.Dto;
using Application.Helpers;
using Application.Models;
using Application.Services.Credentials;
using Application.Services.LoginApi;
using Common.Enums;
using Common.Exceptions;
using Common.Network;
using Domain;
using Domain.Shortcut;
using Domain.User;
using NLog;

namespace Application.User
{
    public class UserService : IUserService
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly ILoginApiService _loginApiService;
        private readonly ICredentialsManager _credentialsManager;
        private readonly HttpClientProvider _httpClientProvider;
        private readonly ISessionManager _sessionManager;
        private readonly ITrustedDeviceApiSevice _trustedDeviceSevice;

        public UserService(
            ILoginApiService loginApiService,
            ICredentialsManager credentialsManager,
            ITrustedDeviceApiSevice trustedDeviceSevice,
            HttpClientProvider clientProvider,
            ISessionManager sessionManager)
        {
            _loginApiService = loginApiService;
            _credentialsManager = credentialsManager;
            _sessionManager = sessionManager;
            _trustedDeviceSevice = trustedDeviceSevice;
            _httpClientProvider = clientProvider;
        }

        public async Task<UserDto> LoginUserAsync(LoginModel model)
        {
            try
            {
                // Authentication comes first, so a rejected login throws before any user or
                // context state changes.
                HandleAuthenticationResults(await _loginApiService.AuthenticateUserAsync(model.UserName, model.Password, model.UserMfa));

                var user = new UserModel
                {
                    UserId = model.UserId,
                    UserName = model.UserName,
                };
                
                // The role comes from the context, where PerformSigninValidationAsync stored it.
                user.SetRole(ApplicationContext.Instance.UserRole);
                user.LoginUser();
                ApplicationContext.Instance.UserName = model.UserName;
                ApplicationContext.Instance.Password = model.Password;

                // Remember-me stores the password together with its creation time. Without
                // remember-me, stored credentials are removed only when ShouldDropRememberMe is
                // set; otherwise they are left as they are.
                if (model.RememberMe)
                {
                    _credentialsManager.SetCredentials(new Credentials
                    {
                        Username = model.UserName, Password = model.Password, CreatedAt = DateTime.Now,
                    });
                }
                else if (model.ShouldDropRememberMe && _credentialsManager.CredentialsExists())
                {
                    _credentialsManager.RemoveCredentials();
                }

                var userInfo = await _loginApiService.GetUserInfoAsync();
                ApplicationContext.Instance.UserInfo = userInfo;

                return UserMap.Map(user);
            }
            catch (ApiResponseException exception)
            {
                // Only ApiResponseException is rewrapped. The exceptions thrown by
                // HandleAuthenticationResults pass through unchanged.
                throw new NotValidUserInputException("Entered Password or One Time Password is incorrect.", exception);
            }
        }

        public async Task LoginAzureAdUserAsync(string userName, HybridEncryptedData token)
        {
            // No password is stored for Azure AD users, and any remembered credentials are removed
            // after a successful sign-in.
            HandleAuthenticationResults(await _loginApiService.AzureAdUserAuthenticateAsync(userName, token));
            ApplicationContext.Instance.UserName = userName;      
            ApplicationContext.Instance.UserInfo = await _loginApiService.GetUserInfoAsync().ConfigureAwait(false);

            if (_credentialsManager.CredentialsExists())
            {
                _credentialsManager.RemoveCredentials();
            }
        }
        
        public async Task<LoginResultDto> LoginWithTrustedDeviceAsync(string userName, HybridEncryptedData passAndDeviceId)
        {
            // This result does not go through HandleAuthenticationResults, so callers must check
            // CanLogin. The context is updated only when login is allowed.
            var loginResult = await _trustedDeviceSevice.AuthenticateUserWithTrustedDeviceAsync(userName, passAndDeviceId).ConfigureAwait(false);

            if (loginResult.CanLogin)
            {
                ApplicationContext.Instance.UserName = userName;
                ApplicationContext.Instance.UserInfo = await _loginApiService.GetUserInfoAsync().ConfigureAwait(false);
            }

            return loginResult;
        }
        
        public async Task<SigninValidationResultDto> PerformSigninValidationAsync(string userName)
        {
            var signinValidationResult = await _loginApiService.PerformSignInValidationAsync(userName).ConfigureAwait(false);

            // A null result leaves the values from an earlier validation in the context.
            if (signinValidationResult != null)
            {
                ApplicationContext.Instance.UserId = signinValidationResult.UserId;
                ApplicationContext.Instance.UserRole = signinValidationResult.Roles;
                ApplicationContext.Instance.CanHaveTrustedDevice = signinValidationResult.CanHaveTrustedDevice;
                ApplicationContext.Instance.TrustedDeviceExpirationDays = signinValidationResult.TrustedDeviceExpirationDays;
                ApplicationContext.Instance.IsAzureAdStaySignedInEnabled = signinValidationResult.IsAzureAdStaySignedInEnabled;
                ApplicationContext.Instance.IsResetMfaAvailable = signinValidationResult.IsResetMfaAvailable;
                ApplicationContext.Instance.IsRememberMeEnabled = signinValidationResult.IsRememberMeEnabled;
                ApplicationContext.Instance.EmailMask = signinValidationResult.EmailMask;
                ApplicationContext.Instance.PhoneMask = signinValidationResult.PhoneMask;
                ApplicationContext.Instance.MfaType = signinValidationResult.MfaType;
            }

            return signinValidationResult;
        }

        public Task RequestMfaCodeAsync(Guid userId) => _loginApiService.RequestMfaCodeAsync(userId);

        public void LogoutUser()
        {
            // Logout is not awaited. The continuation runs only if the call faults and just logs a
            // warning, while local state is cleared at once.
            _loginApiService.LogoutAsync().ContinueWith(
                logoutTask =>
                {
                    LogHelper.LogWarn(logger, "Logout", $"Could not logout user. The reason \"{logoutTask.Exception}\"", null);
                },
                TaskContinuationOptions.OnlyOnFaulted);
            ApplicationContext.Instance.Flush();
            _sessionManager.ExpireSession();
        }

        /// <summary>
        /// Accounts carrying the noncorporateuser role are refused here, even though validation has
        /// already written their data into the context.
        /// </summary>
        public async Task<UserValidationResult> PerformSigninValidationWithCheckAsync(string userName)
        {
            var signinValidationResult = await PerformSigninValidationAsync(userName).ConfigureAwait(false);
            // The role is read from the context, which the call above has just set whenever its
            // result was not null.
            var roles = ApplicationContext.Instance.UserRole;

            if (roles.HasFlag(Roles.noncorporateuser))
            {
                throw new LoginException("Invalid login email address", new InvalidRoleException(roles));
            }

            return signinValidationResult.MapToSignInResult();
        }

        public async Task<bool> AcceptLicenseAgreementAsync()
        {
            // The flag travels in the query string with an empty body. A non-success status
            // returns false instead of throwing.
            var response = await _httpClientProvider.Client
                .PostAsync("api/Account/UpdateUserEula?eula=true", new StringContent(string.Empty))
                .ConfigureAwait(false);

            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// The checks run in a fixed order. A result with WrongInputsCountExceeded set and Error
        /// "x" throws AttemptsLimitExceededException carrying "x", not NotValidUserInputException.
        /// CanLogin is consulted only when there is no error text.
        /// </summary>
        private static void HandleAuthenticationResults(LoginResultDto authenticationResult)
        {
            if (authenticationResult.WrongInputsCountExceeded)
            {
                throw new AttemptsLimitExceededException(authenticationResult.Error ??
                                                         "The maximum number of unsuccessful attempts exceeded");
            }

            if (!string.IsNullOrEmpty(authenticationResult.Error))
            {
                // This error is raised as OperationCanceledException, the type that
                // ShortcutProcessor maps to the Canceled status.
                if (authenticationResult.Error.Contains("Unable to connect to Active Directory"))
                {
                    throw new OperationCanceledException(authenticationResult.Error);
                }

                throw new NotValidUserInputException(authenticationResult.Error, authenticationResult.LoginErrorType);
            }

            if (!authenticationResult.CanLogin)
            {
                throw new LoginException("Sign-in unsuccessful. Please try again.",
                    new AuthenticationException("Login is forbidden"));
            }
        }
    }
}

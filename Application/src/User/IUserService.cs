using System;
using System.Threading.Tasks;
using Application.Dto;
using Application.Models;
using Domain.Shortcut;

namespace Application.User
{
    /// <summary>
    /// Sign-in and session operations for the current user: sign-in validation, password and Azure
    /// AD login, trusted-device login, MFA code requests, license acceptance and logout.
    /// </summary>
    public interface IUserService
    {
        /// <summary>
        /// Performs sing-in validation for the user with the given user name.
        /// </summary>
        /// <param name="userName">
        /// The user name to validate.
        /// </param>
        Task<SigninValidationResultDto> PerformSigninValidationAsync(string userName);

        /// <summary>
        /// Performs sign-in validation with license check for the user with the given user name.
        /// </summary>
        /// <param name="userName">
        /// The user name to validate.
        /// </param>
        Task<UserValidationResult> PerformSigninValidationWithCheckAsync(string userName);

        /// <summary>
        /// Performs login of the user with the given login data.
        /// </summary>
        /// <param name="model">
        /// The login data.
        /// </param>
        Task<UserDto> LoginUserAsync(LoginModel model);

        /// <summary>
        /// Signs in an Azure AD user. The token obtained from the identity provider is passed in
        /// hybrid-encrypted form, so it is never sent in plain text alongside the user name. Unlike
        /// LoginUserAsync, this method returns no user object, so callers must get user data
        /// another way after it completes.
        /// </summary>
        Task LoginAzureAdUserAsync(
            string userName, HybridEncryptedData token);

        /// <summary>
        /// Performs logout.
        /// </summary>
        void LogoutUser();

        /// <summary>
        /// Requests the one time password (OTP) code.
        /// </summary>
        /// <param name="userId">
        /// The user id.
        /// </param>
        Task RequestMfaCodeAsync(Guid userId);

        /// <summary>
        /// Performs Accept License Agreement for the current user.
        /// </summary>
        /// <returns>
        /// A <see cref="bool"/> value indicating the acceptance result.
        /// </returns>
        Task<bool> AcceptLicenseAgreementAsync();

        /// <summary>
        /// Performs user authentication, check Trusted Device registered for account
        /// and setting device ID to server if call first time.
        /// </summary>
        /// <param name="userName">
        /// Name of the user.
        /// </param>
        /// <param name="passAndDeviceId">
        /// Data to hybrid encrypt.
        /// </param>
        /// <returns>
        /// The user.
        /// </returns>
        Task<LoginResultDto> LoginWithTrustedDeviceAsync(string userName, HybridEncryptedData passAndDeviceId);
    }
}

using System;
using System.Threading.Tasks;
using Application.Dto;

namespace Application.Services.LoginApi
{
    /// <summary>
    /// Describes a set of methods to get access to password management functionality
    /// of the server.
    /// </summary>
    public interface IPasswordManagementApiService
    {
        /// <summary>
        /// Gets information about allowed options for password resetting.
        /// </summary>
        /// <param name="userId">
        /// A user id .
        /// </param>
        /// <returns>
        /// Information about password resetting available options.
        /// </returns>
        Task<ResetPasswordOptionsDto> GetResetPasswordOptionsAsync(Guid userId);

        /// <summary>
        /// Requests validation of the MFA code for password resetting process.
        /// If validation fails it throws an exception.
        /// </summary>
        /// <param name="userId">
        /// A user id.
        /// </param>
        /// <param name="mfaCode">
        /// An MFA code for password resetting.
        /// </param>
        Task ValidateResetPasswordMfaCodeAsync(Guid userId, string mfaCode);

        /// <summary>
        /// Requests a SMS hash by last four digits of a phone number for the user.
        /// </summary>
        /// <param name="userId">
        /// A user id.
        /// </param>
        /// <param name="lastFourPhoneDigits">
        /// The last four phone digits.
        /// </param>
        /// <returns>
        /// A SMS hash.
        /// </returns>
        Task<string> GetResetPasswordSmsHashByLastFourPhoneDigitsAsync(
            Guid userId, string lastFourPhoneDigits);

        /// <summary>
        /// Requests validation of the SMS code for password resetting process.
        /// If validation fails it throws an exception.
        /// </summary>
        /// <param name="userId">
        /// A user id.
        /// </param>
        /// <param name="smsHash">
        /// A SMS hash received after requested a password resetting SMS.
        /// </param>
        /// <param name="smsCode">
        /// An SMS code received via SMS for password resetting process.
        /// </param>
        Task ValidateResetPasswordSmsCodeAsync(
            Guid userId, string smsHash, string smsCode);

        /// <summary>
        /// Sends an email for password resetting.
        /// </summary>
        /// <param name="userId">
        /// A user id.
        /// </param>
        /// <param name="isBranded">
        /// The value indicating whether the email should be sent to the
        /// specific branded URL.
        /// </param>
        Task SendResetPasswordEmailAsync(Guid userId, bool isBranded = false);

        /// <summary>
        /// Changes a password.
        /// </summary>
        /// <param name="userId">
        /// The ID of the user whose password is changing.
        /// </param>
        /// <param name="oldPassword">
        /// A password which is currently used by the specified user.
        /// </param>
        /// <param name="newPassword">
        /// A new password.
        /// </param>
        Task ChangePasswordAsync(Guid userId, string oldPassword, string newPassword);

        /// <summary>
        /// Resets password.
        /// </summary>
        /// <param name="userId">
        /// A user id.
        /// </param>
        /// <param name="password">
        /// A new password.
        /// </param>
        /// <returns>
        /// An MFA configuration token.
        /// </returns>
        Task<string> ResetPasswordAsync(Guid userId, string password);

        /// <summary>
        /// Allows to skip forcing MFA setup for password resetting forever.
        /// </summary>
        Task SkipForeverPhoneSetupForPasswordReset();
    }
}

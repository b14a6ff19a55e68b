using System.Collections.Generic;
using System.Threading.Tasks;
using Application.Dto;
using Application.Models;

namespace Application.Services.LoginApi
{
    /// <summary>
    /// Defines methods for performing MFA setup.
    /// </summary>
    public interface ISetupMfaApiService
    {
        /// <summary>
        /// Gets the countries list.
        /// </summary>
        /// <returns>
        /// The countries list.
        /// </returns>
        Task<Dictionary<string, CountryDto>> GetCountriesListAsync();

        /// <summary>
        /// Requests the verification code by email.
        /// </summary>
        /// <param name="userEmail">
        /// The user email.
        /// </param>
        /// <returns>
        /// The <see cref="MfaVerificationCodeDto"/> object.
        /// </returns>
        Task<MfaVerificationCodeDto> RequestVerificationCodeByEmailAsync(
            string userEmail, System.Guid userId);

        /// <summary>
        /// Requests the verification code by text message.
        /// </summary>
        /// <param name="phoneNumber">
        /// A phone number.
        /// </param>
        /// <param name="dialCode">
        /// A phone number country code (ISO 3166-1).
        /// </param>
        /// <returns>
        /// The <see cref="MfaVerificationCodeDto"/> object.
        /// </returns>
        Task<MfaVerificationCodeDto> RequestVerificationCodeByTextMessageAsync(
            string phoneNumber, int dialCode, System.Guid userId);

        /// <summary>
        /// Requests the verification code by text message during MFA setup for
        /// the specified user.
        /// </summary>
        /// <param name="phoneNumber">
        /// A phone number.
        /// </param>
        /// <param name="dialCode">
        /// A phone number country code (ISO 3166-1).
        /// </param>
        /// <param name="isMfaSetup">
        /// <c>True</c> if MFA setup is performed.
        /// <c>False</c> if MFA reset is performed.
        /// </param>
        /// <returns>
        /// The <see cref="MfaVerificationCodeDto"/> object.
        /// </returns>
        Task<MfaVerificationCodeDto> RequestVerificationCodeByTextMessageAsync(
            string phoneNumber, int dialCode, bool isMfaSetup,
            System.Guid userId);

        /// <summary>
        /// Sends new MFA data.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// A <see cref="bool"/> value indicating sending results.
        /// </returns>
        Task<bool> SendNewMfaAsync(MfaDataDto data);

        /// <summary>
        /// Verifies the sms pin.
        /// </summary>
        /// <param name="verificationModel">
        /// The verification model.
        /// </param>
        /// <returns>
        /// A <see cref="bool"/> value indicating verification results.
        /// </returns>
        Task<bool> VerifySmsPinAsync(SmsVerificationDto verificationModel);
    }
}

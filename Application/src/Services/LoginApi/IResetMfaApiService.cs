using System.Threading.Tasks;
using Application.Dto;

namespace Application.Services.LoginApi
{
    /// <summary>
    /// Defines methods for performing MFA reset.
    /// </summary>
    public interface IResetMfaApiService
    {
        /// <summary>
        /// Performs resetting of the MFA for the user.
        /// </summary>
        /// <param name="resetMfaRequest">
        /// The data for resetting MFA.
        /// </param>
        Task ResetMfaAsync(ResetMfaDto resetMfaRequest);

        /// <summary>
        /// Verifies the user's phone number with the specified last digits.
        /// </summary>
        /// <param name="phoneNumberLastDigits">
        /// The last digits of a phone number.
        /// </param>
        /// <returns>
        /// A SMS Hash .
        /// </returns>
        Task<string> VerifyPhoneNumberAsync(string phoneNumberLastDigits);
    }
}

using System.Threading.Tasks;
using Application.Dto;
using Domain.Shortcut;

namespace Application.Services.LoginApi
{
    /// <summary>
    /// Defines methods for performing operations with Trusted Device. 
    /// </summary>
    public interface ITrustedDeviceApiSevice
    {
        /// <summary>
        /// Saves login credentials on server by AD-user account and compares with 
        /// device ID with stored on the server.
        /// </summary>
        /// <param name="username">
        /// The name of user.
        /// </param>
        /// <param name="encryptedData">
        /// Encrypted Password and Id devise.
        /// </param>
        Task<LoginResultDto> AuthenticateUserWithTrustedDeviceAsync(string username, HybridEncryptedData encryptedData);

        /// <summary>
        /// Gets the device ID with which OTP and login with credentials were made.
        /// </summary>
        Task<TrustedDeviceDto> GetTrustedDeviceIdAsync();

        /// <summary>
        /// Sets the Id of the device from that OTP and login with credentials were made.
        /// </summary>
        /// <param name="currentDeviceId">
        /// Id of the device.
        /// </param>
        /// <returns>
        /// <c>True</c> - if operations were completed successfully. Otherwise, <c>False</c>.
        /// </returns>
        Task<bool> SetTrustedDeviceIdAsync(string currentDeviceId);
    }
}

using System.Threading.Tasks;
using Domain;
using Domain.Common;
using Domain.Shortcut;

namespace Application.Shortcut
{
    /// <summary>
    /// Defines methods for performing Trusted Storage authentication for `Shortcut` and `dApp`.
    /// </summary>
    public interface ITrustedDeviceAuthenticationService
    {
        /// <summary>
        /// Authenticate device by current device id and stored on the server.
        /// </summary>
        /// <param name="creds">
        /// Credentials.
        /// </param>
        /// <param name="deviceId">
        /// Current device Id.
        /// </param>
        /// <returns>
        /// <see cref="AuthenticationResult"/>.
        /// </returns>
        Task<Result<AuthenticationResult>> AuthenticateDeviceAsync(Credentials creds, string deviceId);
        /// <summary>
        /// Azure AD variant: takes no stored credentials, only the current device id, because the
        /// user signs in through the identity provider.
        /// </summary>
        Task<Result<AuthenticationResult>> AuthenticateDeviceForAzureUserAsync(string deviceId);
    }
}

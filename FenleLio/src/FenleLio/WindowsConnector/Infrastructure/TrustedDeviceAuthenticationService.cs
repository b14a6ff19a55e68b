/*
 * Checks whether this device may sign in as a trusted device, in one of two ways. A password user
 * signs in through IUserService with the password and device id encrypted together. An Azure
 * user's device id is checked against the one the server holds, or registered if none is held yet.
 * Both methods return a Result whose Value is OK, IncorrectTrustedDevice or Failed, and neither
 * throws: any exception becomes Failed with the exception attached. IncorrectTrustedDevice is kept
 * apart from Failed so callers can tell a device mismatch from other refusals.
 */
using System;
using System.Threading.Tasks;
using Application.Services;
using Application.Services.LoginApi;
using Application.Shortcut;
using Application.User;
using Domain;
using Domain.Common;
using Domain.Shortcut;
using Newtonsoft.Json;

namespace FenleLio.WindowsConnector.Infrastructure
{
    public class TrustedDeviceAuthenticationService : ITrustedDeviceAuthenticationService
    {
        private readonly IUserService _userService;
        private readonly ITrustedDeviceApiSevice _trustedDeviceApiSevice;
        private readonly ITrustedDeviceService _trustedDeviceService;

        public TrustedDeviceAuthenticationService(IUserService userService, ITrustedDeviceApiSevice trustedDeviceApiSevice, ITrustedDeviceService trustedDeviceService)
        {
            _userService = userService;
            _trustedDeviceApiSevice = trustedDeviceApiSevice;
            _trustedDeviceService = trustedDeviceService;
        }

        /// <summary>
        /// Signs in with the password and the device id, both hybrid-encrypted.
        /// </summary>
        public async Task<Result<AuthenticationResult>> AuthenticateDeviceAsync(Credentials creds, string deviceId)
        {
            try
            {
                // The anonymous object serializes to JSON with the keys password and deviceId, and
                // that JSON is encrypted as one string. The user name is passed separately,
                // unencrypted.
                var passAndDeviceId = HybridEncryptionService.EncryptData(JsonConvert.SerializeObject(new { password = creds.Password, deviceId }));
                var loginResult = await _userService.LoginWithTrustedDeviceAsync(creds.Username, passAndDeviceId);

                if (loginResult.CanLogin)
                {
                    return new Result<AuthenticationResult> { Value = AuthenticationResult.OK };
                }

                // A refusal that flags a wrong device id is reported as IncorrectTrustedDevice
                // rather than as an error. Any other refusal carries the server's error text, or a
                // fixed message when that text is null.
                return loginResult.IsIncorrectTrustedDeviceId
                    ? new Result<AuthenticationResult> { Value = AuthenticationResult.IncorrectTrustedDevice }
                    : Failed(Error.FromMessage(loginResult.Error ?? "Login is forbidden"));
            }
            catch (Exception exception)
            {
                return Failed(Error.FromMessage(exception.Message).WithException(exception));
            }
        }

        /// <summary>
        /// The first device seen for the account is stored on the server; later ones must match it.
        /// </summary>
        public async Task<Result<AuthenticationResult>> AuthenticateDeviceForAzureUserAsync(string deviceId)
        {
            try
            {
                var trustedDevice = await _trustedDeviceApiSevice.GetTrustedDeviceIdAsync();

                // A null response or an empty id means no device is recorded yet, so this device
                // is registered. A false from the set call becomes Failed.
                if (string.IsNullOrEmpty(trustedDevice?.DeviceId))
                {
                    return await _trustedDeviceApiSevice.SetTrustedDeviceIdAsync(deviceId)
                        ? new Result<AuthenticationResult> { Value = AuthenticationResult.OK }
                        : Failed(Error.FromMessage("Unable to set the trusted device"));
                }

                // Otherwise the ids are compared with AreIdsEqual, which ignores case, so the same
                // Guid text in upper or lower case matches.
                return new Result<AuthenticationResult>
                {
                    Value = _trustedDeviceService.AreIdsEqual(trustedDevice.DeviceId, deviceId)
                        ? AuthenticationResult.OK
                        : AuthenticationResult.IncorrectTrustedDevice
                };
            }
            catch (Exception exception)
            {
                return Failed(Error.FromMessage(exception.Message).WithException(exception));
            }
        }

        /// <summary>
        /// Every failure path uses this shape: Value is Failed and the error is attached.
        /// </summary>
        private static Result<AuthenticationResult> Failed(Error error) =>
            new Result<AuthenticationResult> { Value = AuthenticationResult.Failed, Error = error };
    }
}

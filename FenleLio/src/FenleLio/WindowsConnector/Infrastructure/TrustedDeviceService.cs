/*
 * Takes the device id from the application id and compares ids as text, ignoring case.
 */
using System;
using Application;
using Application.Shortcut;

namespace FenleLio.WindowsConnector.Infrastructure
{
    /// <summary>
    /// The device id is the installation id; its other Guid text form is the compatible id.
    /// </summary>
    public class TrustedDeviceService : ITrustedDeviceService
    {
        private readonly IApplicationIdService _applicationIdService;

        public TrustedDeviceService(IApplicationIdService applicationIdService)
        {
            _applicationIdService = applicationIdService;
        }

        public string GetId() => _applicationIdService.GetApplicationId();

        /// <summary>
        /// Guid.Parse accepts several Guid text forms, and "D" gives the 36-character hyphenated
        /// form. An id stored as 32 digits without hyphens therefore also matches its hyphenated
        /// form. GetId must return Guid text, or Parse throws FormatException.
        /// </summary>
        public string GetIdCompatible() => Guid.Parse(GetId()).ToString("D");

        public bool IsCurrentIdOrCompatible(string associatedDeviceId) =>
            AreIdsEqual(associatedDeviceId, GetId()) || AreIdsEqual(associatedDeviceId, GetIdCompatible());

        public bool AreIdsEqual(string fisrtId, string secondId) =>
            string.Equals(fisrtId, secondId, StringComparison.OrdinalIgnoreCase);
    }
}

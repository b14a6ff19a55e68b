namespace Application.Shortcut
{
    /// <summary>
    /// Defines methods for performing Trusted Storage authentication for `Shortcut` and `dApp`.
    /// </summary>
    public interface ITrustedDeviceService
    {
        /// <summary>
        /// Get id unique for each device from keyRing on that previously saved it.
        /// </summary>
        /// <returns>
        /// Id unique for each device.
        /// </returns>
        string GetId();
        /// <summary>
        /// Returns the device id in a compatible form, so devices registered under that form can
        /// still be matched.
        /// </summary>
        string GetIdCompatible();
        /// <summary>
        /// Returns true when the given id stored for the account matches either the current id or
        /// the compatible id; use this rather than a plain string comparison.
        /// </summary>
        bool IsCurrentIdOrCompatible(string associatedDeviceId);
        /// <summary>
        /// Compares unique for each `Shortcut` installation device id stored on the server and on the device.
        /// </summary>
        /// <param name="fisrtId">
        /// Id stored on the server.
        /// </param>
        /// <param name="secondId">
        /// Id stored on the device.
        /// </param>
        bool AreIdsEqual(string fisrtId, string secondId);
    }
}

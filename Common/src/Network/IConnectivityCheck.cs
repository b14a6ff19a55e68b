using Common.Exceptions;

namespace Common.Network
{
    /// <summary>
    /// Signals a lost connection by throwing, not by a return value.
    /// </summary>
    public interface IConnectivityCheck
    {
        /// <summary>
        /// Check internet connection is available
        /// </summary>
        /// <exception cref="InternetConnectionException">Thrown when connection is lost</exception>
        void CheckInternetConnection();
    }
}

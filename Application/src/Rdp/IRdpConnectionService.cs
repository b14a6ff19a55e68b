/*
 * Declares an asynchronous interface: a EULA acceptance query returning bool and two connection
 * overloads for an IRemoteResource, one of which also takes Credentials.
 */
using Domain;
using System.Threading.Tasks;

namespace Application.Rdp
{
	public interface IRdpConnectionService
    {
		Task<bool> IsEulaAccepted();
		/// <summary>
		/// Session duration defaults to CONNECT_RDP_SESSION_DURATION_IN_SECONDS when omitted.
		/// </summary>
		Task ConnectToRemoteResourceAsync(IRemoteResource remoteResource, int sessionDuration = AppConstants.CONNECT_RDP_SESSION_DURATION_IN_SECONDS);
		/// <summary>
		/// Uses the same default session duration as the overload without credentials.
		/// </summary>
		Task ConnectToRemoteResourceAsync(IRemoteResource remoteResource, Credentials credentials, int sessionDuration = AppConstants.CONNECT_RDP_SESSION_DURATION_IN_SECONDS);
	}
}

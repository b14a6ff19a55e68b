using Domain;
using System.Threading.Tasks;

namespace Application.Rdp
{
	public interface IRdpConnectionService
    {
		Task<bool> IsEulaAccepted();
		/// <summary>
		/// Session duration defaults to 20 when omitted; the unit is left to implementations.
		/// </summary>
		Task ConnectToRemoteResourceAsync(IRemoteResource remoteResource, int sessionDuration = 20);
		Task ConnectToRemoteResourceAsync(IRemoteResource remoteResource, Credentials credentials, int sessionDuration = 20);
	}
}

/*
 * Opens a remote desktop connection asynchronously from a set of connection parameters.
 */
using Domain.Rdp;
using System.Threading.Tasks;

namespace Application.Rdp
{
	public interface IRdpConnectorAdapter
	{
		Task EstablishConnectionAsync(RdpConnectionParameters connectionParameters);
	}
}

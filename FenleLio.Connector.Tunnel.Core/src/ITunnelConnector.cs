using System.Threading.Tasks;
using FenleLio.Connector.Tunnel.Core.Dto;

namespace FenleLio.Connector.Tunnel.Core
{
    /// <summary>
    /// CreateInstance validates arguments eagerly; CreateTunnel failures surface only when the
    /// returned task is awaited.
    /// </summary>
    public interface ITunnelConnector
    {
        /// <summary>
        /// Creates Relay Tunnel whether AzureRelay or FenleLioRelay
        /// </summary>
        /// <param name="connectionRequest">The Tunnel Connection Request</param>
        Task<TunnelCreationResult> CreateTunnel(ConnectionRequest connectionRequest);
    }
}

/*
 * Creates tunnel instances without the caller picking the implementation.
 */
namespace FenleLio.Connector.AzureRelay.Tunnel.Tunnel
{
    public interface IAzureRelayTunnelFactory
    {
        IAzureRelayTunnel CreateTunnel();
    }
}

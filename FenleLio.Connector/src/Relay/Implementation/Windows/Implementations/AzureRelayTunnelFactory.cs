/*
 * Chooses a tunnel implementation by probing the platform. If a ClientWebSocket can be
 * constructed, it uses the RelayTunnel in scope. Otherwise it falls back to the websocket-sharp
 * RelayTunnel.
 */
using System.Net.WebSockets;
using FenleLio.Connector.AzureRelay.Tunnel.Implementation.Default;
using FenleLio.Connector.AzureRelay.Tunnel.Tunnel;

namespace FenleLio.Connector.Relay.Implementation.Windows.Implementations
{
    public class AzureRelayTunnelFactory : IAzureRelayTunnelFactory
    {
        public IAzureRelayTunnel CreateTunnel()
        {
            IAzureRelayTunnel result;
            if (ClientWebSocketIsSupportedByPlatform())
            {
                result = new RelayTunnel();
            }
            else
            {
                result = new FenleLio.Connector.Relay.Implementation.Implementations.Relay.Windows7Compatible.RelayTunnel();
            }

            return result;
        }

        private static bool ClientWebSocketIsSupportedByPlatform()
        {
            try
            {
                // The probe instance is thrown away. Any exception from construction, such as
                // PlatformNotSupportedException, counts as unsupported.
                new ClientWebSocket();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}

/*
 * Pairs the local client stream with a websocket-sharp WebSocket, so RelayTunnel sends relayed
 * bytes as WebSocket messages.
 */
using System.IO;
using FenleLio.Connector.Common.Relay;
using WebSocketSharp;

namespace FenleLio.Connector.AzureRelay.Tunnel.Implementation.Windows7Compatible
{
    internal class RdpSocketState : SocketState<WebSocket>
    {
        public RdpSocketState(Stream source, WebSocket destination) : base(source, destination)
        {
        }
    }
}

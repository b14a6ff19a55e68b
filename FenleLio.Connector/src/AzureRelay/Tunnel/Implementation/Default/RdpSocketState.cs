/*
 * Pairs a source stream with a destination stream for the shared SocketState relay base.
 */
using System.IO;

namespace FenleLio.Connector.AzureRelay.Tunnel.Implementation.Default
{
    internal class RdpSocketState : FenleLio.Connector.Common.Relay.SocketState<Stream>
    {
        public RdpSocketState(Stream source, Stream destination) : base(source, destination)
        {
        }
    }
}

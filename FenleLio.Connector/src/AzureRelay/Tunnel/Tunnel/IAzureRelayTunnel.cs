/*
 * A terminatable relay tunnel that can bridge a local TCP port to a relay URI.
 */
using System;
using FenleLio.Connector.Common.Interfaces;

namespace FenleLio.Connector.AzureRelay.Tunnel.Tunnel
{
    public interface IAzureRelayTunnel : IRelayTunnel, IRelayTerminatable
    {
        void ConnectRelayClientAndRdpSocket(int localPort, Uri relayUri);
    }
}

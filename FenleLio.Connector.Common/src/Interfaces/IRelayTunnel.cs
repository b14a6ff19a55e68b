/*
 * Exposes a relay tunnel's current state for callers to read.
 */
using FenleLio.Connector.Common.Enums;

namespace FenleLio.Connector.Common.Interfaces
{
    public interface IRelayTunnel
    {
        RelayTunnelState TunnelState { get; }
    }
}

/*
 * The state of a relay tunnel: either still in progress or timed out.
 */
namespace FenleLio.Connector.Common.Enums
{
    public enum RelayTunnelState
    {
        InProgress,
        Timeout
    }
}

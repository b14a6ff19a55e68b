/*
 * Keeps the configured port range start in static state, which Init copies once from the connector
 * settings.
 */
using FenleLio.Connector.Tunnel.Core.Dto;

namespace FenleLio.Connector.Tunnel.Core
{
    internal static class AppSettings
    {
        internal static int? PortsSelectionRangeStart { get; set; }

        internal static void Init(TunnelConnectorSettings settings)
        {
            PortsSelectionRangeStart = settings.PortsSelectionRangeStart;
        }
    }
}

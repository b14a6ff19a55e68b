using System;
using FenleLio.Connector.Common.Dto;
using FenleLio.Connector.Common.Enums;
using FenleLio.Connector.Common.Interfaces;

namespace FenleLio.Connector.Tunnel.Core.Dto
{
    /// <summary>
    /// Returned once the tunnel is set up or, for FenleLioRelay, once its start is queued.
    /// </summary>
    public class TunnelCreationResult
    {
        /// <summary>
        /// The local port to connect to for RDP
        /// </summary>
        public int LocalPort { get; set; }

        public RelayType RelayType { get; set; }

        public ConnectionCredentials ConnectionCredentials { get; set; }

        public IRelayTunnel RelayTunnel { get; set; }

        /// <summary>
        /// MachineId and UserId copy the same values from ConnectionCredentials and can only be set
        /// within this assembly.
        /// </summary>
        public Guid MachineId { get; internal set; }

        public Guid UserId { get; internal set; }
    }
}

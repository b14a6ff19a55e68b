/*
 * Carries the relay connection details for one machine and user; GetConnectionType chooses the
 * relay from whether a FenleLio relay address is present.
 */
using System;
using FenleLio.Connector.Common.Enums;

namespace FenleLio.Connector.Common.Dto
{
    public class ConnectionCredentials
    {
        public Guid MachineId { get; set; }

        public Guid UserId { get; set; }

        public Guid HybridConnectionId { get; set; }

        public string RelayNameSpace { get; set; }

        public string RelayKeyName { get; set; }

        public string RelayKey { get; set; }

        /// <summary>
        /// "ip:port" of the FenleLio relay; empty when the connection goes through the Azure relay.
        /// </summary>
        public string FenleLioRelayPublicAddress { get; set; }

        public RelayType GetConnectionType()
        {
            // Null and empty both select the Azure relay; any other text, even whitespace, selects
            // the FenleLio relay.
            if (string.IsNullOrEmpty(FenleLioRelayPublicAddress))
            {
                return RelayType.AzureRelay;
            }

            return RelayType.FenleLioRelay;
        }
    }
}

/*
 * Describes one relay tunnel. Build sets the local and remote endpoints, and WithRelaySettings
 * then fills in the hybrid connection id and user id on the same instance and returns it, so the
 * two calls can be chained.
 */
using System;
using System.Net;

namespace FenleLio.Connector.TgRelay.Tunnel.Dto
{
    public class TunnelSettings
    {
        /// <summary>
        /// Where the tunnel listens for local clients.
        /// </summary>
        public IPEndPoint LocalEndpoint { get; private set; }

        /// <summary>
        /// The relay each local client is carried to.
        /// </summary>
        public IPEndPoint RemoteEndpoint { get; private set; }

        public Guid HybridConnectionId { get; private set; }

        public Guid UserId { get; private set; }

        public static TunnelSettings Build(IPEndPoint localEndpoint, IPEndPoint remoteEndpoint)
        {
            return new TunnelSettings
            {
                LocalEndpoint = localEndpoint,
                RemoteEndpoint = remoteEndpoint
            };
        }

        /// <summary>
        /// Changes this instance and returns it rather than a copy; until it is called, both ids
        /// stay Guid.Empty.
        /// </summary>
        public TunnelSettings WithRelaySettings(Guid hybridConnectionId, Guid userId)
        {
            HybridConnectionId = hybridConnectionId;
            UserId = userId;
            return this;
        }
    }
}

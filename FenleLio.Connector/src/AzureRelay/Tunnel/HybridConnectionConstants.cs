using System;

namespace FenleLio.Connector.AzureRelay.Tunnel
{
    public static class HybridConnectionConstants
    {
        /// <summary>
        /// How often the relay websocket sends a keep-alive while idle.
        /// </summary>
        public static readonly TimeSpan KeepAliveInterval = TimeSpan.FromMinutes(3.5);
    }
}

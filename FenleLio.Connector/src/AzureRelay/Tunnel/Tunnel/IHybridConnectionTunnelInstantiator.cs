namespace FenleLio.Connector.AzureRelay.Tunnel.Tunnel
{
    /// <summary>
    /// Creates and starts one tunnel for each call; calls with the same parameters are not shared.
    /// </summary>
    public interface IHybridConnectionTunnelInstantiator
    {
        /// <summary>
        ///     This function creates a tunnel.
        /// </summary>
        /// <param name="port">forwarding tcp port</param>
        /// <param name="connectionId">id for tunnel</param>
        /// <param name="relayNameSpace">relay namespace in which to setup tunnel to</param>
        /// <param name="relayManagementKeyName">the managementKey name</param>
        /// <param name="relayManagementKey">the shared access key to management access on remote side</param>
        /// <returns>a tunnel instance</returns>
        IAzureRelayTunnel CreateTunnel(int port, string connectionId, string relayNameSpace, string relayManagementKeyName, string relayManagementKey);
    }
}

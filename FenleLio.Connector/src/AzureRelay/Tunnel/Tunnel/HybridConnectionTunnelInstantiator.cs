using System;
using System.Net;
using System.Threading.Tasks;
using FenleLio.Connector.AzureRelay.Tunnel.Authorization;
using FenleLio.Connector.Common;

namespace FenleLio.Connector.AzureRelay.Tunnel.Tunnel
{
    /// <summary>
    ///     This class provides one tunnel for each tuple of provided parameters.
    /// </summary>
    public class HybridConnectionTunnelInstantiator : IHybridConnectionTunnelInstantiator
    {
        private readonly IAzureRelayTunnelFactory _relayTunnelFactory;

        public HybridConnectionTunnelInstantiator(IAzureRelayTunnelFactory relayTunnelFactory)
        {
            _relayTunnelFactory = relayTunnelFactory;
        }

        /// <summary>
        ///     This function creates a tunnel.
        /// </summary>
        /// <param name="port">forwarding tcp port</param>
        /// <param name="connectionId">id for tunnel</param>
        /// <param name="relayNameSpace">relay namespace in which to setup tunnel to</param>
        /// <param name="relayManagementKeyName">the managementKey name</param>
        /// <param name="relayManagementKey">the shared access key to management access on remote side</param>
        /// <returns>a tunnel instance</returns>
        public IAzureRelayTunnel CreateTunnel(int port, string connectionId, string relayNameSpace, string relayManagementKeyName, string relayManagementKey)
        {
            // Resource address the token is signed for; it is also the base of the address passed
            // to the tunnel.
            var relayResourceUri = $"sb://{relayNameSpace}/{connectionId}";
            var relayAuthToken = AzureRelayTokenProvider.GetSasToken(relayResourceUri, relayManagementKeyName, relayManagementKey);

            var tunnel = _relayTunnelFactory.CreateTunnel();

            // LongRunning gives the blocking accept loop its own thread instead of holding a pool
            // thread.
            var task = Task.Factory.StartNew(state =>
                {
                    var tunnelImplementation = (IAzureRelayTunnel)state;

                    tunnelImplementation.ConnectRelayClientAndRdpSocket(
                        port,
                        new Uri($"{relayResourceUri}?sb-hc-token={WebUtility.UrlEncode(relayAuthToken)}"));

                    return tunnelImplementation;
                },
                tunnel,
                TaskCreationOptions.LongRunning);

            // Runs however the task ends, so the tunnel is always terminated and reports Timeout
            // afterwards.
            task.ContinueWith(tsk => ((IAzureRelayTunnel)tsk.AsyncState).Terminate());

            // Logs only when the accept loop or connecting threw.
            task.ContinueWith(
                faultedTask => LogHelper.LogError(faultedTask.Exception, "Azure Relay error"),
                TaskContinuationOptions.OnlyOnFaulted);

            return tunnel;
        }
    }
}

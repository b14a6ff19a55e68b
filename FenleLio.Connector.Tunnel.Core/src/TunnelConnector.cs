using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using FenleLio.Connector.AzureRelay.Tunnel.Tunnel;
using FenleLio.Connector.Common;
using FenleLio.Connector.Common.Dto;
using FenleLio.Connector.Common.Enums;
using FenleLio.Connector.Common.Exceptions;
using FenleLio.Connector.Common.Interfaces;
using FenleLio.Connector.Common.LocalTcpPort;
using FenleLio.Connector.Common.Services;
using FenleLio.Connector.Relay.Implementation.Windows.Implementations;
using FenleLio.Connector.TgRelay.Tunnel;
using FenleLio.Connector.TgRelay.Tunnel.Dto;
using FenleLio.Connector.Tunnel.Core.Dto;

namespace FenleLio.Connector.Tunnel.Core
{
    public sealed class TunnelConnector : ITunnelConnector
    {
        /// <summary>
        /// Created once in the static constructor and passed to every CredentialsReceiver, so all
        /// instances share one HttpClient and its handler.
        /// </summary>
        private static readonly HttpClient _sharedHttpClient;
        private readonly ICredentialsReceiver _credentialsReceiver;
        private readonly IRdpPortSelector _portSelector;

        static TunnelConnector()
        {
            _sharedHttpClient = new HttpClient(new HttpClientHandler());
        }

        public static TunnelConnector CreateInstance(
            TunnelConnectorSettings settings,
            NLog.LogFactory logFactory)
        {
            // Uses LocalRdpPortSelector as the default port selector.
            return CreateInstance(settings, logFactory, new LocalRdpPortSelector());
        }

        public static TunnelConnector CreateInstance(
            TunnelConnectorSettings settings,
            NLog.LogFactory logFactory,
            IRdpPortSelector rdpPortSelector)
        {
            // The null checks run before Init, so a bad argument leaves the static settings and
            // logging unchanged.
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (logFactory == null)
            {
                throw new
                    ArgumentNullException(nameof(logFactory));
            }

            if (rdpPortSelector == null)
            {
                throw new ArgumentNullException(nameof(rdpPortSelector));
            }

            // These overwrite static state, so a later CreateInstance with other settings also
            // changes the port range start that existing instances read on their next
            // CreateTunnel.
            AppSettings.Init(settings);
            LogHelper.Init(logFactory);
            return new TunnelConnector(
                new CredentialsReceiver(_sharedHttpClient, new TgCredentialsDecryptionService()), rdpPortSelector);
        }

        private TunnelConnector(
            ICredentialsReceiver credentialsReceiver,
            IRdpPortSelector portSelector)
        {
            _credentialsReceiver = credentialsReceiver;
            _portSelector = portSelector;
        }

        public Task<TunnelCreationResult> CreateTunnel(ConnectionRequest request)
        {
            if (request == null) { throw new ArgumentNullException(nameof(request)); }

            // The request goes in as the task state. The async credential fetch is blocked on with
            // GetResult, so an exception from it or from any later step faults the returned task.
            return Task.Factory.StartNew((object state) =>
                {
                    var req = state as ConnectionRequest;
                    var host = $"https://{req.TgWebSiteDomain}";
                    var credentials = this._credentialsReceiver
                        .ReceiveCredentialsAsync(host, req.ConnectionId, req.DecryptionKey)
                        .GetAwaiter().GetResult();

                    // Passes the configured range start, which is null when the settings left it
                    // unset.
                    var availableLocalPort = this._portSelector.GetAvailablePort(AppSettings.PortsSelectionRangeStart);

                    var relayType = credentials.GetConnectionType();

                    IRelayTunnel relayTunnel = null;

                    // Any relay type other than the two handled ones throws a RelayException that
                    // carries the credential ids and the website domain.
                    switch (relayType)
                    {
                        case RelayType.AzureRelay:
                            relayTunnel = InstantiateAzureRelayConnection(credentials, availableLocalPort);
                            break;
                        case RelayType.FenleLioRelay:
                            relayTunnel = InstantiateTgRelayConnection(credentials, availableLocalPort);
                            break;
                        default:
                            throw ConstructRelayException("Invalid relay type", credentials, req.TgWebSiteDomain);
                    }

                    // For the FenleLio relay, this result is built while Start may still be
                    // running on its own task.
                    return new TunnelCreationResult()
                    {
                        LocalPort = availableLocalPort,
                        RelayType = relayType,
                        ConnectionCredentials = credentials,
                        RelayTunnel = relayTunnel,
                        MachineId = credentials.MachineId,
                        UserId = credentials.UserId
                    };
                },
                request);
        }

        /// <summary>
        /// Runs Start on a separate long-running task and returns the tunnel object without waiting
        /// for Start to finish.
        /// </summary>
        private IRelayTunnel InstantiateTgRelayConnection(ConnectionCredentials credentials, int availableLocalPort)
        {
            var tunnel = new TgRelayTunnel();

            var localEndpoint = new IPEndPoint(IPAddress.Loopback, availableLocalPort);

            // A malformed address throws before any tunnel task starts, which faults the outer
            // CreateTunnel task.
            IPEndPoint remoteEndpoint = this.ParseRemoteEndpoint(credentials.FenleLioRelayPublicAddress);

            var tunnelSetings = TunnelSettings.Build(localEndpoint, remoteEndpoint)
                .WithRelaySettings(credentials.HybridConnectionId, credentials.UserId);

            var tunnelTask = Task.Factory.StartNew((object state)=>
                {
                    (state as TgRelayTunnel).Start(tunnelSetings);
                    return state as IRelayTerminatable;
                }, tunnel, TaskCreationOptions.LongRunning);

            // Runs whenever the task finishes, faulted included, and terminates the tunnel it was
            // started with.
            tunnelTask.ContinueWith(tsk => { (tsk.AsyncState as IRelayTerminatable).Terminate(); });
            // Runs only when Start threw, and logs the aggregated exception; the Terminate
            // continuation above also runs in that case.
            tunnelTask.ContinueWith(tsk =>
            {
                LogHelper.LogError(tsk.Exception, "FenleLio Relay error");
            }, TaskContinuationOptions.OnlyOnFaulted);

            return tunnel;
        }

        private IRelayTunnel InstantiateAzureRelayConnection(ConnectionCredentials credentials, int availableLocalPort)
        {
            // Passes the hybrid connection id as a string, together with the relay namespace, key
            // name and key.
            var connectionInstantiator = new HybridConnectionTunnelInstantiator(
                new AzureRelayTunnelFactory());

            return connectionInstantiator.CreateTunnel(
                availableLocalPort,
                credentials.HybridConnectionId.ToString(),
                credentials.RelayNameSpace,
                credentials.RelayKeyName,
                credentials.RelayKey);
        }

        private Exception ConstructRelayException(string message, ConnectionCredentials credentials, string host)
        {
            return new RelayException(message)
            {
                HybridConnectionId = credentials.HybridConnectionId,
                UserId = credentials.UserId,
                MachineId = credentials.MachineId,
                WebsiteHost = host
            };
        }

        private IPEndPoint ParseRemoteEndpoint(string address)
        {
            var split = address.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

            if (split.Length != 2) { throw new ArgumentException("Invalid FenleLioRelayPublicAddress provided"); }

            return new IPEndPoint(IPAddress.Parse(split[0]), int.Parse(split[1]));
        }
    }
}

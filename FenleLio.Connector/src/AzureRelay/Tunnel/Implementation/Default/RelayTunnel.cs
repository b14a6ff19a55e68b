/*
 * Bridges local TCP clients on a loopback port to an Azure Relay hybrid connection over
 * websockets. ConnectRelayClientAndRdpSocket accepts each client, opens a relay stream for it
 * through CreateConnection and starts two asynchronous read pumps, one per direction, that both
 * run through OnDataReceive. Every forwarded chunk refreshes _lastRecordedActivity and resets the
 * watchdog, and TunnelState compares that timestamp with now to report InProgress or Timeout.
 * Terminate stops the listener and closes the latest local socket and relay websocket.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FenleLio.Connector.AzureRelay.Tunnel.Tunnel;
using FenleLio.Connector.Common;
using FenleLio.Connector.Common.Enums;
using FenleLio.Connector.Common.Exceptions;
using FenleLio.Connector.Common.Interfaces;

namespace FenleLio.Connector.AzureRelay.Tunnel.Implementation.Default
{
    using System.Net.WebSockets;

    /// <summary>
    /// Tunnel variant built on ClientWebSocket, wrapped as a stream.
    /// </summary>
    internal class RelayTunnel : IAzureRelayTunnel
    {
        private Socket _localClient;
        private ClientWebSocket _remoteClient;
        private TcpListener _server;

        /// <summary>
        /// Shared by both pumps of every client, so traffic in either direction keeps the tunnel
        /// alive.
        /// </summary>
        private DateTime _lastRecordedActivity;
        private const int TIME_SPAN_OF_TOLERATED_INACTIVITY_WITHIN_TUNNEL_IN_SECONDS = 180;

        public RelayTunnel()
        {
            _lastRecordedActivity = DateTime.UtcNow;
        }

        public RelayTunnelState TunnelState
        {
            get
            {
                // Example: last activity 200 seconds ago gives 200 > 180 and reports Timeout;
                // exactly 180 seconds still reports InProgress.
                if ((DateTime.UtcNow - _lastRecordedActivity).TotalSeconds <=
                    TIME_SPAN_OF_TOLERATED_INACTIVITY_WITHIN_TUNNEL_IN_SECONDS)
                {
                    return RelayTunnelState.InProgress;
                }

                return RelayTunnelState.Timeout;
            }
        }

        /// <summary>
        /// Blocks for good, accepting clients one after another; each gets two read pumps, relay to
        /// local and local to relay.
        /// </summary>
        public void ConnectRelayClientAndRdpSocket(int localPort, Uri relayUri)
        {
            // Listens on loopback only, so the port can be reached only from this machine.
            _server = new TcpListener(System.Net.IPAddress.Loopback, localPort);
            _server.Start();

            while (true)
            {
                var localClient = _server.AcceptTcpClient();
                // Overwritten for each accepted client, so Terminate closes only the most recent
                // local socket.
                _localClient = localClient.Client;
                // Blocks the accept loop until the relay connects or the retries run out; a
                // RelayConnectionException then leaves the loop and ends this method.
                var relayClient = CreateConnection(relayUri);
                this.StartReadingFromRelay(relayClient, localClient.GetStream());

                // Source is the local TCP stream and destination is the relay stream, the mirror
                // of the state built in StartReadingFromRelay.
                var rdpSocketState = new RdpSocketState(localClient.GetStream(), relayClient);

                localClient.Client.BeginReceive(rdpSocketState.Buffer, 0, rdpSocketState.Buffer.Length, SocketFlags.None,
                    OnDataReceive, rdpSocketState);
            }
        }

        /// <summary>
        /// Starts the relay-to-local pump, reusing the same handler with the roles swapped.
        /// </summary>
        private void StartReadingFromRelay(System.IO.Stream relayStream, System.IO.Stream localStream)
        {
            RdpSocketState rdpSocketState = new RdpSocketState(relayStream, localStream);
            relayStream.BeginRead(rdpSocketState.Buffer, 0, rdpSocketState.Buffer.Length, OnDataReceive, rdpSocketState);
        }

        /// <summary>
        /// Serves both directions; any exception or a zero-byte read ends only that direction's
        /// pump.
        /// </summary>
        private void OnDataReceive(IAsyncResult result)
        {
            var rdpSocketState = (RdpSocketState) result.AsyncState;

            try
            {
                var bytesReceived = rdpSocketState.SourceStream.EndRead(result);

                // Zero bytes means the source was closed; WebSocketStream also returns 0 when the
                // relay sends a close message.
                if (bytesReceived != 0)
                {
                    _lastRecordedActivity = System.DateTime.UtcNow;
                    RelayWatchdog.Reset();

                    // Write completes before the next read is started, so chunks reach the
                    // destination in the order they were read.
                    rdpSocketState.DestinationStream
                        .Write(rdpSocketState.Buffer, 0, bytesReceived);

                    rdpSocketState.SourceStream.BeginRead(rdpSocketState.Buffer, 0,
                        rdpSocketState.Buffer.Length, OnDataReceive, rdpSocketState);
                }
                else
                {
                    RelayWatchdog.ConnectionTerminated();
                    // Dispose closes both the source and the destination, so the opposite pump's
                    // pending read also ends and that pump cleans up as well.
                    rdpSocketState.Dispose();
                }
            }
            catch (Exception exception)
            {
                LogHelper.LogError(exception);
                rdpSocketState.Dispose();
            }
        }

        /// <summary>
        /// Retries up to 51 attempts, 2.5 second timeout each and 500 ms between, so about 2
        /// minutes at most before giving up.
        /// </summary>
        private WebSocketStream CreateConnection(Uri endpoint)
        {
            var exceptions = new Dictionary<Type, Exception>();
            
            ClientWebSocket remoteClient;
            for (var i = 0; ; i++)
            {
                try
                {
                    // A new ClientWebSocket for each attempt, since an instance whose connect
                    // failed cannot be connected again.
                    remoteClient = new ClientWebSocket();
                    remoteClient.Options.KeepAliveInterval = HybridConnectionConstants.KeepAliveInterval;
                    remoteClient.Options.SetBuffer(65536, 65536);
                    // A fresh Guid for each attempt gives each connection its own id.
                    Uri hybridConnectionUri =
                        HybridConnectionUtility.BuildUri(endpoint.Host, endpoint.Port, endpoint.AbsolutePath, endpoint.Query, "connect", Guid.NewGuid().ToString());
                    // The token cancels the attempt after 2500 ms; the resulting exception is
                    // handled like any other failed attempt.
                    remoteClient.ConnectAsync(hybridConnectionUri, new CancellationTokenSource(2500).Token).GetAwaiter().GetResult();
                    _remoteClient = remoteClient;
                    return new WebSocketStream(remoteClient);
                }
                catch (Exception ex)
                {
                    // Keeps only the last exception of each type, so the error report stays short.
                    exceptions[ex.GetType()] = ex;

                    // i starts at 0, so this throws on the 51st failure and skips the final sleep.
                    if (i == 50)
                    {
                        throw new RelayConnectionException("Couldn't connect to tunnel", exceptions.Values);
                    }

                    Thread.Sleep(500);
                }
            }
        }

        public void Terminate()
        {
            // reset timestamp, so tunnel is recognized as dead for cleanup
            _lastRecordedActivity = new DateTime();

            // Stopping the listener makes the blocking AcceptTcpClient throw, which ends the
            // accept loop.
            _server?.Stop();
            _localClient?.Close();
            _remoteClient?.Dispose();
        }
    }
}

/*
 * Bridges a loopback TCP port to an Azure Relay Hybrid Connection through websocket-sharp.
 * ConnectRelayClientAndRdpSocket accepts local clients in a blocking loop. For each client it
 * opens a relay WebSocket, whose messages are written to the local socket, and starts an async
 * receive whose callback forwards local bytes to the WebSocket. Each forwarded chunk refreshes
 * _lastRecordedActivity, which TunnelState checks, and calls RelayWatchdog.Reset. Terminate stops
 * the listener and closes the most recent client and WebSocket.
 */
using System;
using System.Net.Sockets;
using FenleLio.Connector.AzureRelay.Tunnel;
using FenleLio.Connector.AzureRelay.Tunnel.Implementation.Windows7Compatible;
using FenleLio.Connector.AzureRelay.Tunnel.Tunnel;
using FenleLio.Connector.Common;
using FenleLio.Connector.Common.Enums;
using WebSocketSharp;

namespace FenleLio.Connector.Relay.Implementation.Implementations.Relay.Windows7Compatible
{
    internal class RelayTunnel : IAzureRelayTunnel
    {
        private Socket _localClient;
        private WebSocket _relayConnection;
        private TcpListener _server;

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
                // Only local-to-relay traffic refreshes the timestamp. With 179 seconds since then
                // the state is InProgress, and with 181 seconds it is Timeout.
                if ((DateTime.UtcNow - _lastRecordedActivity).TotalSeconds <= TIME_SPAN_OF_TOLERATED_INACTIVITY_WITHIN_TUNNEL_IN_SECONDS)
                {
                    return RelayTunnelState.InProgress;
                }

                return RelayTunnelState.Timeout;
            }
        }

        public void ConnectRelayClientAndRdpSocket(int localPort, Uri relayUri)
        {
            _server = new TcpListener(System.Net.IPAddress.Loopback, localPort);
            _server.Start();

            // The loop ends only through an exception, for example when AcceptTcpClient throws
            // after Terminate stops the listener. Each pass overwrites _localClient and
            // _relayConnection, so Terminate reaches only the latest pair.
            while (true)
            {
                var localClient = _server.AcceptTcpClient();
                _localClient = localClient.Client;
                // The WebSocket is connected before receiving starts, so local data already has
                // somewhere to go.
                _relayConnection = PrepareHybridConnectionWebSocket(relayUri, localClient.Client);
                var rdpSocketState = new RdpSocketState(localClient.GetStream(), _relayConnection);

                localClient.Client.BeginReceive(rdpSocketState.Buffer, 0, rdpSocketState.Buffer.Length, SocketFlags.None, OnDataReceiveFromRdp, rdpSocketState);
            }
        }

        private void OnDataReceiveFromRdp(IAsyncResult result)
        {
            var rdpSocketState = (RdpSocketState)result.AsyncState;

            try
            {
                var bytesReceived = rdpSocketState.SourceStream.EndRead(result);

                // Zero bytes means the local peer closed. A WebSocket that is no longer alive also
                // ends forwarding.
                if (bytesReceived != 0 && rdpSocketState.DestinationStream.IsAlive)
                {
                    _lastRecordedActivity = System.DateTime.UtcNow;
                    RelayWatchdog.Reset();

                    // The data is copied into an array of exactly bytesReceived length, because
                    // the next read refills the shared buffer.
                    byte[] data = new byte[bytesReceived];
                    Array.Copy(rdpSocketState.Buffer, 0, data, 0, bytesReceived);
                    rdpSocketState.DestinationStream.Send(data);

                    // The next read starts only after the send, which keeps chunks in order.
                    rdpSocketState.SourceStream.BeginRead(rdpSocketState.Buffer, 0, rdpSocketState.Buffer.Length, OnDataReceiveFromRdp, rdpSocketState);
                }
                else
                {
                    // This marks the whole process as terminated for RelayWatchdog, not just this
                    // connection.
                    RelayWatchdog.ConnectionTerminated();
                    rdpSocketState.Dispose();
                }
            }
            catch (Exception exception)
            {
                // Any exception is logged, the state is disposed, and the exception is not
                // rethrown, so only this connection ends.
                LogHelper.LogError(exception);
                rdpSocketState.Dispose();
            }
        }

        private WebSocket PrepareHybridConnectionWebSocket(Uri endpoint, Socket rdpSocket)
        {
            // The path and query come from relayUri, so its sb-hc-token goes along with them. Each
            // connection gets a new GUID as sb-hc-id and the action "connect".
            Uri hybridConnectionUri = HybridConnectionUtility.BuildUri(endpoint.Host, endpoint.Port, endpoint.AbsolutePath, endpoint.Query, "connect", Guid.NewGuid().ToString());
            var ws = new WebSocket(hybridConnectionUri.AbsoluteUri);
            ws.Connect();
            ws.OnMessage += (sender, e) =>
            {
                // An empty message, or a local socket that has already disconnected, closes the
                // WebSocket instead of forwarding.
                if (e.RawData.Length == 0 || !rdpSocket.Connected)
                {
                    ws.Close();
                    return;
                }

                rdpSocket.Send(e.RawData);
            };
            return ws;
        }

        public void Terminate()
        {
            // reset timestamp, so tunnel is recognized as dead for cleanup
            _lastRecordedActivity = new DateTime();

            // The null-conditional calls let Terminate run before any connection, or before the
            // listener exists.
            _server?.Stop();
            _localClient?.Close();
            _relayConnection?.Close();
        }
    }
}

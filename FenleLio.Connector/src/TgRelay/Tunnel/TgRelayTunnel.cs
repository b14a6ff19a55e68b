using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using FenleLio.Connector.AzureRelay.Tunnel.Tunnel;
using FenleLio.Connector.Common;
using FenleLio.Connector.Common.Enums;
using FenleLio.Connector.Common.Interfaces;
using FenleLio.Connector.Common.Relay;
using FenleLio.Connector.TgRelay.Tunnel.Dto;

namespace FenleLio.Connector.TgRelay.Tunnel
{
    /// <summary>
    /// Tunnel over plain TCP to the FenleLio relay.
    /// </summary>
    public class TgRelayTunnel : IRelayTunnel, IRelayTerminatable
    {
        private Socket _localClient;
        private Socket _relayClient;
        private TcpListener _server;

        private DateTime _lastRecordedActivity;
        private const int TIME_SPAN_OF_TOLERATED_INACTIVITY_WITHIN_TUNNEL_IN_SECONDS = 180;

        public TgRelayTunnel()
        {
            _lastRecordedActivity = DateTime.UtcNow;
        }

        public RelayTunnelState TunnelState
        {
            get
            {
                if ((DateTime.UtcNow - _lastRecordedActivity).TotalSeconds <=
                    TIME_SPAN_OF_TOLERATED_INACTIVITY_WITHIN_TUNNEL_IN_SECONDS)
                {
                    return RelayTunnelState.InProgress;
                }

                return RelayTunnelState.Timeout;
            }
        }

        /// <summary>
        /// Blocks, accepting local clients one after another until Terminate stops the listener;
        /// each gets its own relay connection, which first names the hybrid connection and the user
        /// in one line "{HybridConnectionId} {UserId}\n", then two read pumps, relay to local and
        /// local to relay.
        /// </summary>
        public void Start(TunnelSettings settings)
        {
            _server = new TcpListener(settings.LocalEndpoint);
            _server.Start();

            while (true)
            {
                var localClient = _server.AcceptTcpClient();
                _localClient = localClient.Client;

                var relayClient = new TcpClient(settings.RemoteEndpoint.AddressFamily);
                _relayClient = relayClient.Client;
                relayClient.Connect(settings.RemoteEndpoint);
                var relayStream = relayClient.GetStream();

                var header = Encoding.UTF8.GetBytes($"{settings.HybridConnectionId:D} {settings.UserId:D}\n");
                relayStream.Write(header, 0, header.Length);

                StartReading(relayStream, localClient.GetStream());
                StartReading(localClient.GetStream(), relayStream);
            }
        }

        private void StartReading(Stream sourceStream, Stream destinationStream)
        {
            var socketState = new SocketState<Stream>(sourceStream, destinationStream);
            sourceStream.BeginRead(socketState.Buffer, 0, socketState.Buffer.Length, OnDataReceive, socketState);
        }

        /// <summary>
        /// Serves both directions; any exception or a zero-byte read closes both ends of the pair.
        /// </summary>
        private void OnDataReceive(IAsyncResult result)
        {
            var socketState = (SocketState<Stream>)result.AsyncState;

            try
            {
                var bytesReceived = socketState.SourceStream.EndRead(result);

                if (bytesReceived != 0)
                {
                    _lastRecordedActivity = DateTime.UtcNow;
                    RelayWatchdog.Reset();

                    socketState.DestinationStream.Write(socketState.Buffer, 0, bytesReceived);

                    socketState.SourceStream.BeginRead(socketState.Buffer, 0, socketState.Buffer.Length,
                        OnDataReceive, socketState);
                }
                else
                {
                    RelayWatchdog.ConnectionTerminated();
                    socketState.Dispose();
                }
            }
            catch (Exception exception)
            {
                LogHelper.LogError(exception);
                socketState.Dispose();
            }
        }

        /// <summary>
        /// Stops the listener, which makes the blocking accept throw and ends Start, and closes the
        /// last local client and relay connection.
        /// </summary>
        public void Terminate()
        {
            // reset timestamp, so tunnel is recognized as dead for cleanup
            _lastRecordedActivity = new DateTime();

            _server?.Stop();
            _localClient?.Close();
            _relayClient?.Close();
        }
    }
}

/*
 * Checks the relay tunnel parts. The Azure Relay SAS token and hybrid connection URI builders are
 * tested as pure functions, the factory of the tunnel connector on its argument checks, and the
 * own-relay tunnel end to end over loopback. In that end-to-end test, the test plays both the RDP
 * client that dials the tunnel's local port and the relay that accepts the tunnel's outbound
 * connection. The helpers retry the connect and bound every read with HangGuard, so a stuck tunnel
 * fails the test instead of blocking it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using FenleLio.Connector.AzureRelay.Tunnel;
using FenleLio.Connector.AzureRelay.Tunnel.Authorization;
using FenleLio.Connector.Common.Enums;
using FenleLio.Connector.Common.LocalTcpPort;
using FenleLio.Connector.TgRelay.Tunnel;
using FenleLio.Connector.TgRelay.Tunnel.Dto;
using FenleLio.Connector.Tunnel.Core;
using FenleLio.Connector.Tunnel.Core.Dto;
using Xunit;

namespace Tests.Connector
{
    public class RelayTunnelTests
    {
        private static readonly TimeSpan HangGuard = TimeSpan.FromSeconds(30);

        [Fact]
        public void SasTokenSignsTheEncodedResourceAndExpiry()
        {
            var resource = "sb://localhost:1234/" + Guid.NewGuid();
            var token = AzureRelayTokenProvider.GetSasToken(resource, "keyName", "secret");

            Assert.StartsWith("SharedAccessSignature ", token);
            // The token body holds four &-separated fields in a fixed order (sr, sig, se, skn),
            // and the test reads them by position.
            var fields = token.Substring("SharedAccessSignature ".Length).Split('&');
            Assert.Equal("sr=" + WebUtility.UrlEncode(resource), fields[0]);
            // Substring(3) drops "se=", leaving the expiry in Unix seconds.
            var se = fields[2].Substring(3);
            // The signature is recomputed as HMAC-SHA256, keyed with the UTF-8 secret, over the
            // URL-encoded resource, a newline and the expiry. It is Base64 encoded and then
            // URL-encoded once more inside the token.
            var sig = Convert.ToBase64String(new HMACSHA256(Encoding.UTF8.GetBytes("secret"))
                .ComputeHash(Encoding.UTF8.GetBytes(WebUtility.UrlEncode(resource) + "\n" + se)));
            Assert.Equal("sig=" + WebUtility.UrlEncode(sig), fields[1]);
            Assert.True(long.Parse(se) > DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            Assert.Equal("skn=keyName", fields[3]);
        }

        /// <summary>
        /// A leading slash on the path is not doubled. An existing query is kept ahead of the
        /// action and id parameters, with its encoded characters unchanged in AbsoluteUri.
        /// </summary>
        [Theory]
        [InlineData("hc1", "", "wss://localhost:1234/$hc/hc1?sb-hc-action=connect&sb-hc-id=id1")]
        [InlineData("/hc1", "?sb-hc-token=Shared+sr%3Dsb%253a%252f", "wss://localhost:1234/$hc/hc1?sb-hc-token=Shared+sr%3Dsb%253a%252f&sb-hc-action=connect&sb-hc-id=id1")]
        public void BuildUriAddsTheHybridConnectionPathActionAndId(string path, string query, string expected)
        {
            Assert.Equal(expected, HybridConnectionUtility.BuildUri("localhost", 1234, path, query, "connect", "id1").AbsoluteUri);
        }

        [Fact]
        public async Task TgRelayTunnelCarriesBytesBothWaysAndEndsOnTerminate()
        {
            var relay = new TcpListener(IPAddress.Loopback, 0);
            relay.Start();
            var hybridConnectionId = Guid.NewGuid();
            var userId = Guid.NewGuid();
            // The port is chosen up front so the test knows where the tunnel will listen for the
            // local client.
            var localPort = new LocalRdpPortSelector().GetAvailablePort(null);
            var settings = TunnelSettings.Build(new IPEndPoint(IPAddress.Loopback, localPort), (IPEndPoint)relay.LocalEndpoint)
                .WithRelaySettings(hybridConnectionId, userId);
            var tunnel = new TgRelayTunnel();
            // Start blocks while the tunnel runs, so it gets a dedicated long-running thread and
            // is watched through run.
            var run = Task.Factory.StartNew(() => tunnel.Start(settings), TaskCreationOptions.LongRunning);
            try
            {
                using (var local = await ConnectAsync(localPort))
                using (var peer = await relay.AcceptTcpClientAsync().WaitAsync(HangGuard))
                {
                    await WriteAsync(local, "desktop\n");
                    // Before any client bytes, the tunnel writes a header line with both ids in D
                    // format: 36 + 1 space + 36 + 1 newline = 74 bytes.
                    Assert.Equal($"{hybridConnectionId:D} {userId:D}\n", await ReadAsync(peer, 74));
                    Assert.Equal("desktop\n", await ReadAsync(peer, 8));
                    await WriteAsync(peer, "machine: desktop\n");
                    Assert.Equal("machine: desktop\n", await ReadAsync(local, 17));
                    Assert.Equal(RelayTunnelState.InProgress, tunnel.TunnelState);

                    // Closing the relay side must end the local side too; a read returning 0 means
                    // end of stream.
                    peer.Close();
                    Assert.Equal(0, await local.GetStream().ReadAsync(new byte[1], 0, 1).WaitAsync(HangGuard));
                }

                // After Terminate the run task must finish within the guard, and the tunnel
                // reports Timeout as its final state.
                tunnel.Terminate();
                await Task.WhenAny(run, Task.Delay(HangGuard));
                Assert.True(run.IsCompleted);
                Assert.Equal(RelayTunnelState.Timeout, tunnel.TunnelState);
            }
            finally
            {
                // Terminate is called again here so that a failure earlier in the test still stops
                // the tunnel, and the relay listener is released.
                tunnel.Terminate();
                relay.Stop();
            }
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void TunnelConnectorRefusesNullArguments(int nullArgument)
        {
            // Each case passes null for exactly one argument; the expected ParamName is picked by
            // the same index, so case 1 expects "logFactory".
            var exception = Assert.Throws<ArgumentNullException>(() => TunnelConnector.CreateInstance(
                nullArgument == 0 ? null : new TunnelConnectorSettings(),
                nullArgument == 1 ? null : new NLog.LogFactory(),
                nullArgument == 2 ? null : new LocalRdpPortSelector()));

            Assert.Equal(new[] { "settings", "logFactory", "rdpPortSelector" }[nullArgument], exception.ParamName);
        }

        /// <summary>
        /// Retries until the tunnel listens; the guard only stops a hang.
        /// </summary>
        private static async Task<TcpClient> ConnectAsync(int port)
        {
            var deadline = DateTime.UtcNow + HangGuard;
            while (true)
            {
                // A fresh client is made on each try because a failed one is disposed.
                var client = new TcpClient();
                try
                {
                    await client.ConnectAsync(IPAddress.Loopback, port);
                    return client;
                }
                catch (SocketException) when (DateTime.UtcNow < deadline)
                {
                    client.Dispose();
                    await Task.Delay(50);
                }
            }
        }

        private static Task WriteAsync(TcpClient client, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return client.GetStream().WriteAsync(bytes, 0, bytes.Length);
        }

        private static async Task<string> ReadAsync(TcpClient client, int length)
        {
            var buffer = new byte[length];
            // ReadExactlyAsync waits for all length bytes even if TCP delivers them in pieces, and
            // throws if the stream ends first.
            await client.GetStream().ReadExactlyAsync(buffer, 0, length).AsTask().WaitAsync(HangGuard);
            return Encoding.UTF8.GetString(buffer);
        }
    }
}

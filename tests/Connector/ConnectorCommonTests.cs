/*
 * Exercises the connector's shared pieces against real loopback sockets: the RDP port selector,
 * the relay type chosen from the credentials, decryption of the credential blob, and the receiver
 * that fetches that blob over HTTP. Encrypt builds a blob in the IV-then-ciphertext Base64 layout
 * that the decryption service reads. ReceiveAsync plays a one-shot HTTP server, so the receiver's
 * request path and its handling of the status code can be checked without a live service.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using FenleLio.Connector.Common.Dto;
using FenleLio.Connector.Common.Enums;
using FenleLio.Connector.Common.Exceptions;
using FenleLio.Connector.Common.LocalTcpPort;
using FenleLio.Connector.Common.Services;
using Xunit;

namespace Tests.Connector
{
    public class ConnectorCommonTests
    {
        /// <summary>
        /// Sixteen characters give a 16-byte AES key when Encrypt takes their UTF-8 bytes. The same
        /// text is handed to the decryption service as its key.
        /// </summary>
        private const string Key = "0123456789abcdef";
        /// <summary>
        /// Bounds each awaited step, so a stuck server or tunnel fails the test instead of hanging
        /// it.
        /// </summary>
        private static readonly TimeSpan HangGuard = TimeSpan.FromSeconds(30);
        private static readonly Guid MachineId = new Guid("6f1c1a52-3c4e-4b1e-9d7a-0c2b5e8f9a11");

        [Fact]
        public void PortSelectorWithoutRangeStartGivesAFreeLoopbackPort()
        {
            var port = new LocalRdpPortSelector().GetAvailablePort(null);

            // Starting a listener throws if the port is already bound, so reaching Stop is itself
            // the assertion.
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            listener.Stop();
        }

        [Fact]
        public void PortSelectorWithRangeStartGivesTheFirstFreePortFromIt()
        {
            // Port 0 lets the OS pick a free port, which this listener then holds.
            var taken = new TcpListener(IPAddress.Loopback, 0);
            taken.Start();
            var takenPort = ((IPEndPoint)taken.LocalEndpoint).Port;

            // While the start port is held, the selector must move past it, for example held 50000
            // gives 50001 or higher.
            Assert.True(new LocalRdpPortSelector().GetAvailablePort(takenPort) > takenPort);
            taken.Stop();
            // Once the port is free again, the start port itself comes back, so the search
            // includes its first value.
            Assert.Equal(takenPort, new LocalRdpPortSelector().GetAvailablePort(takenPort));
        }

        /// <summary>
        /// Only a non-empty relay address selects the own relay; an empty string and null both fall
        /// back to Azure Relay.
        /// </summary>
        [Theory]
        [InlineData("127.0.0.1:5000", RelayType.FenleLioRelay)]
        [InlineData("", RelayType.AzureRelay)]
        [InlineData(null, RelayType.AzureRelay)]
        public void ConnectionTypeFollowsTheFenleLioRelayAddress(string address, RelayType expected)
        {
            Assert.Equal(expected, new ConnectionCredentials { FenleLioRelayPublicAddress = address }.GetConnectionType());
        }

        [Fact]
        public void DecryptionReadsTheCredentials()
        {
            var credentials = new TgCredentialsDecryptionService().Decrypt(Encrypt(Key), Key);

            Assert.Equal(MachineId, credentials.MachineId);
            Assert.Equal("localhost:1234", credentials.RelayNameSpace);
            Assert.Equal("127.0.0.1:5000", credentials.FenleLioRelayPublicAddress);
        }

        [Fact]
        public void DecryptionWithAWrongKeyFails()
        {
            // The wrong key has the same length, so this checks that another key does not quietly
            // yield credentials; any exception type is accepted.
            Assert.ThrowsAny<Exception>(() => new TgCredentialsDecryptionService().Decrypt(Encrypt(Key), "fedcba9876543210"));
        }

        [Fact]
        public async Task ReceiverFetchesAndDecryptsTheConnectionCredentials()
        {
            var credentials = await ReceiveAsync("200 OK", Encrypt(Key));

            Assert.Equal(MachineId, credentials.MachineId);
        }

        [Fact]
        public async Task ReceiverTurnsANonSuccessStatusIntoCredentialsReceiveException()
        {
            await Assert.ThrowsAsync<CredentialsReceiveException>(() => ReceiveAsync("404 Not Found", ""));
        }

        /// <summary>
        /// Base64(IV || AES-CBC(JSON)) as the web site sends it.
        /// </summary>
        private static string Encrypt(string key)
        {
            // One GUID fills MachineId, UserId and HybridConnectionId; only MachineId and the two
            // relay addresses are asserted.
            var json = "{\"MachineId\":\"" + MachineId + "\",\"UserId\":\"" + MachineId + "\",\"HybridConnectionId\":\"" + MachineId +
                       "\",\"RelayNameSpace\":\"localhost:1234\",\"RelayKeyName\":\"name\",\"RelayKey\":\"key\",\"FenleLioRelayPublicAddress\":\"127.0.0.1:5000\"}";
            using (var aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                var iv = new byte[16];
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(json), iv);
                // data begins with iv.Length zero bytes, matching the zero IV, and the ciphertext
                // is copied after them, so the blob reads as IV followed by ciphertext.
                var data = new byte[iv.Length + cipher.Length];
                cipher.CopyTo(data, iv.Length);
                return Convert.ToBase64String(data);
            }
        }

        /// <summary>
        /// Serves one HTTP answer on a loopback port, checks the request line and lets the receiver fetch it.
        /// </summary>
        private static async Task<ConnectionCredentials> ReceiveAsync(string status, string body)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // Reads the request line, drains the headers up to the blank line, sends a single
                // response that closes the connection, and returns the request line for the
                // assertion.
                var server = Task.Run(async () =>
                {
                    using (var client = await listener.AcceptTcpClientAsync())
                    {
                        var stream = client.GetStream();
                        var reader = new StreamReader(stream);
                        var requestLine = await reader.ReadLineAsync();
                        while (!string.IsNullOrEmpty(await reader.ReadLineAsync()))
                        {
                        }

                        // Content-Length counts characters; that equals the byte count only
                        // because every body here is ASCII (Base64 or empty).
                        var answer = Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}");
                        await stream.WriteAsync(answer, 0, answer.Length);
                        return requestLine;
                    }
                });
                // Turning off the proxy keeps the loopback request from being routed through a
                // system proxy.
                var receiver = new CredentialsReceiver(new HttpClient(new HttpClientHandler { UseProxy = false }), new TgCredentialsDecryptionService());
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;

                // The receive is started before the server task is awaited, because the server
                // answers only once this request arrives.
                var receive = receiver.ReceiveCredentialsAsync($"http://127.0.0.1:{port}", "conn1", Key);
                Assert.Equal("GET /api/connectors/credentials/conn1 HTTP/1.1", await server.WaitAsync(HangGuard));
                return await receive.WaitAsync(HangGuard);
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion above fails.
                listener.Stop();
            }
        }
    }
}

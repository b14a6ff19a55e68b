/*
 * Serves one HTTP answer from a loopback TcpListener on port 0, which lets the system pick a free
 * port. A request is sent through TgHttpHandler to that server. An OK answer that is not JSON must
 * raise SessionExpiredException and set the handler's expired flag, while a JSON answer passes
 * through.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Common.Exceptions;
using Common.Network;
using Xunit;

namespace Tests.Rules
{
    public class NetworkRulesTests
    {
        [Theory]
        [InlineData("text/html", true)] // a sign-in page after the session ended
        [InlineData("application/json; charset=utf-8", false)]
        public async Task An_ok_answer_that_is_not_json_expires_the_session(string contentType, bool expires)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var server = Task.Run(async () =>
                {
                    using var client = await listener.AcceptTcpClientAsync();
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    // The server reads request lines until the blank line that ends the headers,
                    // so it answers only after the whole request has arrived.
                    while (!string.IsNullOrEmpty(await reader.ReadLineAsync()))
                    {
                    }

                    // The body "{}" is exactly the 2 bytes given in Content-Length. Connection:
                    // close ends the exchange after a single answer.
                    var answer = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: {contentType}\r\nContent-Length: 2\r\nConnection: close\r\n\r\n{{}}");
                    await stream.WriteAsync(answer, 0, answer.Length);
                });
                var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
                // Turning the proxy off sends the request straight to the loopback server.
                var handler = new TgHttpHandler(url) { UseProxy = false };

                var request = new HttpClient(handler).GetAsync(url);

                if (expires)
                {
                    await Assert.ThrowsAsync<SessionExpiredException>(() => request);
                }
                else
                {
                    Assert.Equal(HttpStatusCode.OK, (await request).StatusCode);
                }
                // The flag must match the outcome, so a JSON answer leaves it false.
                Assert.Equal(expires, handler.IsCurrentSessionExpired);
                // Awaiting the server brings out any failure on its side. The finally block always
                // stops the listener.
                await server;
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}

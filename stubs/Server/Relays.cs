// Stand-in for the web service's two relay ends: the FenleLio relay (plain TCP on loopback, opened by
// TgRelayTunnel with the header line "{HybridConnectionId} {UserId}\n") and the Azure relay
// (websocket at /$hc/{HybridConnectionId}?sb-hc-token=...&sb-hc-action=connect, SAS token checked
// with the connection's relay key). Behind either, it plays the remote desktop of the connection's
// machine: each line it receives is answered with "{machine name}: {line}".
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;

namespace Stubs.Server;

public static class Relays
{
    public static async Task AcceptFenleLioRelayAsync(TcpListener listener, Store s)
    {
        while (true)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(); }
            catch (Exception) { return; }

            _ = Task.Run(() => ServeTcpAsync(client, s));
        }
    }

    private static async Task ServeTcpAsync(TcpClient client, Store s)
    {
        using (client)
        {
            var stream = client.GetStream();
            var header = new List<byte>();
            var one = new byte[1];
            while (header.Count < 200 && await stream.ReadAsync(one) == 1 && one[0] != '\n')
            {
                header.Add(one[0]);
            }

            var parts = Encoding.UTF8.GetString(header.ToArray()).Trim().Split(' ');
            if (parts.Length != 2 || !Guid.TryParse(parts[0], out var hc) || !Guid.TryParse(parts[1], out var user))
            {
                return;
            }

            var conn = s.RelayOpened(x => x.HybridId == hc && x.UserId == user);
            if (conn == null)
            {
                return;
            }

            try { await DesktopAsync(s, conn, b => stream.ReadAsync(b), b => stream.WriteAsync(b)); }
            catch (Exception) { }
            finally { s.RelayClosed(conn); }
        }
    }

    public static void MapAzureRelay(WebApplication app, Store s)
    {
        app.Map("/$hc/{id}", async (HttpContext c, string id) =>
        {
            await s.Gate.WaitAsync();
            var conn = s.Connections.Values.FirstOrDefault(x => x.HybridId.ToString() == id.ToLowerInvariant());
            s.Gate.Release();
            if (conn == null || !c.WebSockets.IsWebSocketRequest)
            {
                c.Response.StatusCode = 404;
                return;
            }

            if (c.Request.Query["sb-hc-action"] != "connect" || !SasValid(c, conn, id))
            {
                c.Response.StatusCode = 401;
                return;
            }

            using var ws = await c.WebSockets.AcceptWebSocketAsync();
            if (s.RelayOpened(x => x == conn) == null)
            {
                return;
            }

            try
            {
                await DesktopAsync(s, conn,
                    async b => { var r = await ws.ReceiveAsync(b, default); return r.MessageType == WebSocketMessageType.Close ? 0 : r.Count; },
                    b => ws.SendAsync(b, WebSocketMessageType.Binary, true, default));
                await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, default);
            }
            catch (Exception) { }
            finally { s.RelayClosed(conn); }
        });
    }

    /// <summary>"SharedAccessSignature sr=..&amp;sig=..&amp;se=..&amp;skn=..": sig = HMACSHA256(relay key, sr as sent + "\n" + se).</summary>
    private static bool SasValid(HttpContext c, Connection conn, string id)
    {
        const string prefix = "SharedAccessSignature ";
        string token = c.Request.Query["sb-hc-token"];
        if (token == null || !token.StartsWith(prefix))
        {
            return false;
        }

        var fields = token[prefix.Length..].Split('&').Select(p => p.Split('=', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
        if (!fields.TryGetValue("sr", out var sr) || !fields.TryGetValue("sig", out var sig) || !fields.TryGetValue("se", out var se))
        {
            return false;
        }

        // The skn field is never read, so any key name passes as long as the signature was made
        // with this connection's relay key; Azure Relay instead looks up the key by that name.
        var mac = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(conn.RelayKey), Encoding.UTF8.GetBytes(sr + "\n" + se)));
        return string.Equals(WebUtility.UrlDecode(sr), $"sb://{c.Request.Host.Value}/{id}", StringComparison.OrdinalIgnoreCase)
            && long.TryParse(se, out var expiry) && expiry > DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            && CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(mac), Encoding.UTF8.GetBytes(WebUtility.UrlDecode(sig)));
    }

    /// <summary>The remote desktop: answers each received line with the machine's name and the line.</summary>
    private static async Task DesktopAsync(Store s, Connection conn, Func<Memory<byte>, ValueTask<int>> read, Func<ReadOnlyMemory<byte>, ValueTask> write)
    {
        var name = s.Data.Machines.First(m => m.Id == conn.MachineId).Hostname;
        var pending = new List<byte>();
        var buffer = new byte[8192];
        int n;
        while ((n = await read(buffer)) > 0)
        {
            pending.AddRange(buffer.AsSpan(0, n).ToArray());
            int nl;
            while ((nl = pending.IndexOf((byte)'\n')) >= 0)
            {
                var line = Encoding.UTF8.GetString(pending.GetRange(0, nl).ToArray()).TrimEnd('\r');
                pending.RemoveRange(0, nl + 1);
                await write(Encoding.UTF8.GetBytes($"{name}: {line}\n"));
            }
        }
    }
}

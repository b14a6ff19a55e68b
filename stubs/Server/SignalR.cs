// Stand-in for the web service's ASP.NET SignalR endpoint (the 2.x protocol that
// Microsoft.AspNet.SignalR.Client 2.4.2 speaks) at /signalr with its "synchronizationHub":
// negotiate (no websockets), connect and reconnect over serverSentEvents or longPolling, poll, start,
// send (the registerClient invocation, which ties the connection to a user id), abort and ping. The
// server pushes onApproveSignIn (a sign-in pin) and onMfaSetup (the MFA type just set up) to the
// connections registered for that user.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.WebUtilities;

namespace Stubs.Server;

public class SignalR
{
    private const string HubName = "synchronizationHub";
    private readonly ConcurrentDictionary<string, Client> _clients = new();

    private class Client
    {
        public readonly Channel<string> Queue = Channel.CreateUnbounded<string>();
        public Guid? User;
        public long Sent;
    }

    public void Push(Guid user, string method, string argument)
    {
        var message = JsonSerializer.Serialize(new { H = HubName, M = method, A = new[] { argument } });
        foreach (var client in _clients.Values.Where(c => c.User == user))
        {
            client.Queue.Writer.TryWrite(message);
        }
    }

    public void Map(WebApplication app)
    {
        app.Map("/signalr/negotiate", (HttpContext c) =>
        {
            // The token is random and has no tie to the ConnectionId sent beside it, whereas
            // ASP.NET SignalR makes its connection token by protecting the connection id together
            // with the user's identity.
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            _clients[token] = new Client();
            return Results.Json(new
            {
                Url = "/signalr", ConnectionToken = token, ConnectionId = Guid.NewGuid().ToString(), KeepAliveTimeout = 20.0, DisconnectTimeout = 30.0,
                ConnectionTimeout = 110.0, TryWebSockets = false, ProtocolVersion = c.Request.Query["clientProtocol"].FirstOrDefault() ?? "1.5",
                TransportConnectTimeout = 5.0, LongPollDelay = 0.0,
            }, Store.Wire);
        });
        app.Map("/signalr/connect", ConnectAsync);
        app.Map("/signalr/reconnect", ConnectAsync);
        app.Map("/signalr/poll", async (HttpContext c) =>
        {
            if (Find(c) is not Client client) { c.Response.StatusCode = 400; return; }
            using var wait = CancellationTokenSource.CreateLinkedTokenSource(c.RequestAborted);
            // A poll is held for at most 20 seconds here and then answered with an empty frame,
            // well short of the 110-second ConnectionTimeout this stub announces at negotiate,
            // which is how long an ASP.NET SignalR server lets a long poll wait.
            wait.CancelAfter(TimeSpan.FromSeconds(20));
            List<string> messages;
            try { messages = await TakeAsync(client, wait.Token) ?? new(); }
            catch (OperationCanceledException) { messages = new(); }
            await WriteJsonAsync(c, Frame(client, messages));
        });
        app.Map("/signalr/start", (HttpContext c) => Find(c) == null ? Results.BadRequest() : Results.Json(new { Response = "started" }, Store.Wire));
        app.Map("/signalr/ping", () => Results.Json(new { Response = "pong" }, Store.Wire));
        app.Map("/signalr/abort", (HttpContext c) =>
        {
            if (_clients.TryRemove(c.Request.Query["connectionToken"].ToString(), out var client)) client.Queue.Writer.TryComplete();
            return Results.Ok();
        });
        app.Map("/signalr/send", async (HttpContext c) =>
        {
            if (Find(c) is not Client client) return Results.BadRequest();
            // The client posts "data=..." form-encoded but without a Content-Type, so the body is parsed here.
            var data = JsonNode.Parse(QueryHelpers.ParseQuery(await new StreamReader(c.Request.Body).ReadToEndAsync())["data"].ToString());
            var id = Store.Prop(data, "I");
            var argument = (Store.PropNode(data, "A") as JsonArray)?.FirstOrDefault()?.ToString();
            if (!string.Equals(Store.Prop(data, "H"), HubName, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(Store.Prop(data, "M"), "registerClient", StringComparison.OrdinalIgnoreCase) || !Guid.TryParse(argument, out var user))
            {
                return Results.Json(new { I = id, E = "Unknown hub method or argument." }, Store.Wire);
            }

            client.User = user;
            return Results.Json(new { I = id }, Store.Wire);
        });
    }

    private Client Find(HttpContext c) => _clients.TryGetValue(c.Request.Query["connectionToken"].ToString(), out var client) ? client : null;

    private async Task ConnectAsync(HttpContext c)
    {
        if (Find(c) is not Client client) { c.Response.StatusCode = 400; return; }
        if (c.Request.Query["transport"] == "longPolling")
        {
            await WriteJsonAsync(c, Frame(client, new List<string>(), init: true));
            return;
        }

        c.Response.ContentType = "text/event-stream";
        c.Features.Get<IHttpResponseBodyFeature>()?.DisableBuffering();
        async Task SendAsync(string data)
        {
            await c.Response.WriteAsync($"data: {data}\n\n");
            await c.Response.Body.FlushAsync();
        }

        try
        {
            await SendAsync("initialized");
            await SendAsync(Frame(client, new List<string>(), init: true));
            while (true)
            {
                using var keepAlive = CancellationTokenSource.CreateLinkedTokenSource(c.RequestAborted);
                keepAlive.CancelAfter(TimeSpan.FromSeconds(10));
                List<string> messages;
                try { messages = await TakeAsync(client, keepAlive.Token); }
                catch (OperationCanceledException) when (!c.RequestAborted.IsCancellationRequested) { messages = new(); }
                if (messages == null) return;
                await SendAsync(messages.Count == 0 ? "{}" : Frame(client, messages));
            }
        }
        catch (Exception) when (c.RequestAborted.IsCancellationRequested) { }
    }

    /// <summary>The queued messages, waiting for at least one; null once the connection was aborted.</summary>
    private static async Task<List<string>> TakeAsync(Client client, CancellationToken ct)
    {
        if (!await client.Queue.Reader.WaitToReadAsync(ct)) return null;
        var messages = new List<string>();
        while (client.Queue.Reader.TryRead(out var m)) messages.Add(m);
        return messages;
    }

    private static string Frame(Client client, List<string> messages, bool init = false) =>
        $"{{\"C\":\"{Interlocked.Increment(ref client.Sent)}\"{(init ? ",\"S\":1" : string.Empty)},\"M\":[{string.Join(",", messages)}]}}";

    private static Task WriteJsonAsync(HttpContext c, string json)
    {
        c.Response.ContentType = "application/json; charset=utf-8";
        return c.Response.WriteAsync(json);
    }
}

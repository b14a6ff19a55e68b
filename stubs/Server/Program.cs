// Stand-in for the FenleLio web service that the client calls: the REST endpoints of the services in
// Application, the old ASP.NET SignalR "synchronizationHub", the connector credentials, the
// FenleLio relay (TCP) and the Azure relay (websocket) ends, which also play the remote desktop, the
// RDP file signing endpoint and the Azure AD authority's endpoints (AzureAd.cs). HTTPS on loopback
// only, with the certificate stubs/certs.sh makes.
//
// Run:  dotnet run --project stubs/Server -- --urls https://localhost:5443 [--RelayPort 0] [--Outbox path]
// In-process: await StubServer.StartAsync(httpsPort: 0, dataDir: AppContext.BaseDirectory)
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace Stubs.Server;

public static class Program
{
    public static async Task Main(string[] args)
    {
        await using var server = await StubServer.StartAsync(args);
        Console.WriteLine($"Stub server: {server.BaseUrl} (FenleLio relay 127.0.0.1:{server.RelayPort}, outbox {server.OutboxPath})");
        await server.App.WaitForShutdownAsync();
    }
}

public sealed class StubServer : IAsyncDisposable
{
    private TcpListener _relay;

    public WebApplication App { get; private set; }
    public Store Store { get; private set; }
    public int HttpsPort { get; private set; }
    public int RelayPort => Store.RelayPort;
    public string BaseUrl => $"https://localhost:{HttpsPort}/";
    public string OutboxPath => Store.Settings.Outbox;

    /// <summary>Starts on 127.0.0.1 (port 0 = any free port) with data.json and hybrid_private.pem from dataDir.</summary>
    public static Task<StubServer> StartAsync(int httpsPort, string dataDir, string outbox = null, int relayPort = 0)
    {
        var args = new List<string> { "--urls", $"https://127.0.0.1:{httpsPort}", "--DataDir", dataDir, "--RelayPort", relayPort.ToString() };
        if (outbox != null)
        {
            args.AddRange(new[] { "--Outbox", outbox });
        }

        return StartAsync(args.ToArray());
    }

    public static async Task<StubServer> StartAsync(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var config = builder.Configuration;
        var urls = config["urls"] ?? "https://localhost:5443";
        if (urls.Split(';').Select(u => new Uri(u.Replace("*", "x")).Host).Any(h => h != "localhost" && h != "127.0.0.1" && h != "[::1]"))
        {
            throw new ArgumentException("The stub server binds to loopback only: " + urls);
        }

        builder.WebHost.UseUrls(urls);
        var settings = new Settings();
        settings.DataDir = new[] { config["DataDir"], builder.Environment.ContentRootPath, AppContext.BaseDirectory }
            .First(d => d != null && File.Exists(Path.Combine(d, "data.json")));
        settings.Outbox = Path.GetFullPath(config["Outbox"] ?? Path.Combine(settings.DataDir, "outbox.txt"));
        foreach (var p in typeof(Settings).GetFields().Where(f => f.FieldType == typeof(int)))
        {
            if (int.TryParse(config[p.Name], out var v))
            {
                p.SetValue(settings, v);
            }
        }

        var cert = LoadCertificate(config["Certificate"], settings.DataDir, builder.Environment.ContentRootPath);
        builder.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h => h.ServerCertificate = cert));

        var server = new StubServer { Store = new Store(settings) };
        var app = server.App = builder.Build();
        var store = server.Store;
        store.Hub = new SignalR();
        app.UseWebSockets();
        app.Use(async (c, next) =>
        {
            // One API call at a time: the handlers then share the store's state without locks.
            if (!c.Request.Path.StartsWithSegments("/api"))
            {
                await next();
                return;
            }

            await store.Gate.WaitAsync();
            try { await next(); }
            finally { store.Gate.Release(); }
        });
        AuthApi.Map(app, store);
        ResourceApi.Map(app, store);
        store.Hub.Map(app);
        Relays.MapAzureRelay(app, store);
        AzureAd.Map(app, store);

        server._relay = new TcpListener(IPAddress.Loopback, settings.RelayPort);
        server._relay.Start();
        store.RelayPort = ((IPEndPoint)server._relay.LocalEndpoint).Port;
        _ = Relays.AcceptFenleLioRelayAsync(server._relay, store);

        await app.StartAsync();
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        server.HttpsPort = new Uri(address).Port;
        return server;
    }

    /// <summary>The given .pfx, else .certs/server.pfx or stubs/.certs/server.pfx in a folder above the data or the working folder.</summary>
    private static X509Certificate2 LoadCertificate(string path, params string[] starts)
    {
        path ??= starts.Append(AppContext.BaseDirectory)
            .SelectMany(s => Enumerable.Range(0, 8).Select(i => Path.Combine(new[] { s }.Concat(Enumerable.Repeat("..", i)).ToArray())))
            .SelectMany(d => new[] { Path.Combine(d, ".certs", "server.pfx"), Path.Combine(d, "stubs", ".certs", "server.pfx") })
            .FirstOrDefault(File.Exists)
            ?? throw new FileNotFoundException("No server.pfx found: run stubs/certs.sh first, or pass --Certificate path.pfx");
        return X509CertificateLoader.LoadPkcs12FromFile(path, string.Empty);
    }

    public async ValueTask DisposeAsync()
    {
        _relay?.Stop();
        await App.StopAsync();
        await App.DisposeAsync();
    }
}

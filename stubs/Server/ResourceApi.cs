// Stand-in for the FenleLio web service: desktop, domain and app lists (search and X-Pagination
// paging), password encryption, the connector link and its credentials, RemoteApp parameters, RDP
// settings, branding and RDP file signing, as MachinesApiService, RdpConfigurationApiService,
// RdpSessionConfigurationApiService, BrandingApiService and the connector's CredentialsReceiver call them.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using static Stubs.Server.AuthApi;

namespace Stubs.Server;

public static class ResourceApi
{
    public static void Map(WebApplication app, Store s)
    {
        IResult Signed(HttpContext c, Func<User, IResult> f) => s.Me(c) is User u ? f(u) : Results.Unauthorized();
        IResult AdminOnly(HttpContext c, Func<User, IResult> f) => Signed(c, u => u.IsAdmin || u.IsTech ? f(u) : J("Not allowed for this role.", 403));

        app.MapGet("/api/v2/Machines/PersonalMachines", (HttpContext c) => Signed(c, u => Page(c, s, u, s.PersonalMachines(u), m => m.Hostname, m => UserMachine(m))));
        app.MapGet("/api/v2/Machines/AssignedMachines", (HttpContext c) => Signed(c, u => Page(c, s, u, s.AssignedMachines(u), m => m.Hostname, m => UserMachine(m))));
        app.MapGet("/api/v2/Machines/DomainMachines", (HttpContext c) => AdminOnly(c, u => Page(c, s, u, s.DomainMachines(u), m => m.Hostname, m => UserMachine(m))));
        app.MapGet("/api/v2/machines/CustomerDomainMachines", (HttpContext c) => AdminOnly(c, u => Page(c, s, u, s.CustomerMachines(u), m => m.Hostname + " " + m.Domain, m => new
        {
            m.Id, m.Hostname, IP = m.Ip, DNSDomainName = m.Domain, m.IsServer, AssignedUserCount = m.Assigned.Length, AssignedGroupCount = m.Groups,
            m.IsActive, m.IsPooled, m.IsAzureJoined, m.ReportedBy,
        })));
        app.MapGet("/api/v2/Domains/GetCustomerDomains", (HttpContext c) => AdminOnly(c, u => Page(c, s, u, s.CustomerDomains(u), d => d.DnsName, d => new
        {
            id = d.Id, dnsName = d.DnsName, usersCount = s.Data.Users.Count(x => x.Domain == d.DnsName), machinesCount = s.Data.Machines.Count(m => m.Domain == d.DnsName),
            applicationsCount = s.Data.Apps.Count(a => s.MachineOf(a)?.Domain == d.DnsName), isAppPublishingEnabled = d.AppPublishing,
            isAzureAdEnabled = (d.Origin & 2) != 0, origin = d.Origin, sentries = d.Sentries,
        })));
        app.MapGet("/api/v2/MachinesApplications/GetAssignedPublishedApplications", (HttpContext c) => Signed(c, u => Page(c, s, u, s.AssignedApps(u), a => a.Name, a => PublishedApp(s, a))));
        app.MapGet("/api/v2/MachinesApplications/GetCustomerPublishedApplications", (HttpContext c) => AdminOnly(c, u => Page(c, s, u, s.CustomerApps(u), a => a.Name + " " + s.MachineOf(a)?.Domain, a =>
        {
            var p = PublishedApp(s, a);
            p["DomainName"] = s.MachineOf(a)?.Domain;
            p["NumberOfGroups"] = a.Groups;
            p["NumberOfUsers"] = a.Assigned.Length;
            return p;
        })));

        app.MapGet("/api/Domains/GetDomainShortData", (HttpContext c) => Signed(c, u =>
            s.DomainOf(u) is Domain d && (d.Status == 1 || c.Request.Query["onlyActiveDomains"] != "true") ? J(new { d.Id, d.DnsName }) : J("No active domain.", 404)));
        app.MapGet("/api/Domains/GetCustomerDomains", (HttpContext c) => Signed(c, u =>
            J(s.CustomerDomains(u).Where(d => d.Status == 1 || c.Request.Query["onlyActiveDomains"] != "true").Select(d => new { d.Id, d.DnsName }))));

        // ---- the connector link ----
        // An Azure AD user's shortcut has no password: it comes as null.
        app.MapPost("/api/encryption/encrypt", async (HttpContext c) =>
            s.Me(c) == null ? Results.Unauthorized() : J(Store.Seal(JsonSerializer.Deserialize<string>(await new StreamReader(c.Request.Body).ReadToEndAsync()) ?? string.Empty, s.SecretKey)));
        app.MapGet("/api/encryption/encrypt", (HttpContext c) => Signed(c, u => J(Store.Seal(c.Request.Query["text"], s.SecretKey))));

        app.MapGet("/api/connectors/getconnectoruri", (HttpContext c) => Signed(c, u =>
        {
            var q = c.Request.Query;
            string appName = q["appName"];
            Guid.TryParse(q["machineId"], out var id);
            // A published app may be opened by its own id: then its machine and name are used.
            var published = s.Data.Apps.FirstOrDefault(a => a.Id == id);
            var m = published != null ? s.MachineOf(published) : s.Data.Machines.FirstOrDefault(x => x.Id == id);
            appName ??= published?.Name;
            if (m == null || !s.CanUse(u, m)) return J("Unknown machine.", 404);
            if (appName != null && !s.Data.Apps.Any(a => s.MachineOf(a) == m && string.Equals(a.Name, appName, StringComparison.OrdinalIgnoreCase))) return J("Unknown application.", 404);
            if (!string.Equals(q["userLogin"], u.Username, StringComparison.OrdinalIgnoreCase) && !string.Equals(q["userLogin"], u.Email, StringComparison.OrdinalIgnoreCase)) return J("The login is not the signed-in user's.", 400);
            string password;
            try { password = Store.Unseal(q["passwordHash"], s.SecretKey); }
            catch (Exception) { return J("The password hash cannot be read.", 400); }

            if (password != u.Password && !(password == string.Empty && (s.DomainOf(u)?.Origin & 2) != 0)) return J("The password is not the user's.", 400);
            if (!m.IsActive) return J("The machine is offline.", 405);
            var now = DateTime.UtcNow;
            if (s.LastLinks.TryGetValue((u.Id, m.Id, appName), out var last) && (now - last).TotalSeconds < s.Settings.RapidClickSeconds) return J("Please wait before connecting again.", 406);
            var d = s.DomainOf(m);
            if (d != null && s.SeatsInUse(d) >= d.Seats) return J("No free licence.", 403);
            s.LastLinks[(u.Id, m.Id, appName)] = now;
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";
            var conn = new Connection
            {
                Id = Guid.NewGuid().ToString(), Key = RandomNumberGenerator.GetString(chars, 16), MachineId = m.Id, UserId = u.Id, HybridId = Guid.NewGuid(),
                AppName = appName, RelayKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)), Created = now,
            };
            s.Connections[conn.Id] = conn;
            var uri = $"fenlelio://connect?connectionId={conn.Id}&decryptionKey={conn.Key}&tgWebSiteHost={c.Request.Host.Value}"
                + (appName != null ? "&publishedAppName=" + Uri.EscapeDataString(appName) : string.Empty) + $"&isAzureJoined={m.IsAzureJoined}";
            return J(new { connectorUri = uri });
        }));

        app.MapGet("/api/connectors/credentials/{connectionId}", (HttpContext c, string connectionId) =>
        {
            if (!s.Connections.TryGetValue(connectionId, out var conn)) return Results.Text("Unknown connection.", "text/plain", statusCode: 404);
            var fenleLio = !string.Equals(s.Data.Machines.First(m => m.Id == conn.MachineId).Relay, "Azure", StringComparison.OrdinalIgnoreCase);
            var credentials = new
            {
                conn.MachineId, conn.UserId, HybridConnectionId = conn.HybridId,
                RelayNameSpace = fenleLio ? null : c.Request.Host.Value, RelayKeyName = fenleLio ? null : "stub-relay-key", RelayKey = fenleLio ? null : conn.RelayKey,
                FenleLioRelayPublicAddress = fenleLio ? $"127.0.0.1:{s.RelayPort}" : null,
            };
            return Results.Text(Store.Seal(JsonSerializer.Serialize(credentials, Store.Wire), Encoding.UTF8.GetBytes(conn.Key)), "text/plain");
        });

        app.MapGet("/api/connectors/appparams", (HttpContext c) =>
        {
            Guid.TryParse(c.Request.Query["machineId"], out var id);
            var a = s.Data.Apps.FirstOrDefault(x => s.MachineOf(x)?.Id == id && string.Equals(x.Name, c.Request.Query["appName"], StringComparison.OrdinalIgnoreCase));
            return a == null ? J("Unknown application.", 404) : J(new { ApplicationPath = a.Path, ApplicationCmdParams = a.Args ?? string.Empty });
        });

        // ---- RDP settings ----
        app.MapGet("/api/Connectors/GetRdpSessionConfiguration", (HttpContext c) => Signed(c, u =>
            c.Request.Query["userId"] == u.Id.ToString() ? J(new { rdpConfiguration = u.Rdp ?? s.Data.DefaultRdp }) : J("Not your settings.", 403)));
        app.MapPost("/api/Connectors/UpdateUserRdpConfigs", async (HttpContext c) =>
        {
            if (s.Me(c) is not User u) return Results.Unauthorized();
            u.Rdp = (await Body(c)) as JsonObject;
            return J(true);
        });
        app.MapGet("/api/Connectors/GetRdpConfigurationForDomain", (HttpContext c) => Signed(c, u =>
            s.ManagedDomains(u).FirstOrDefault(d => d.Id.ToString() == c.Request.Query["domainId"]) is Domain d
                ? (d.Rdp == null ? Results.Text("null", "application/json") : J(d.Rdp)) : J("Not a domain you manage.", 403)));
        app.MapPost("/api/Connectors/UpdateRdpConfigsForDomains", async (HttpContext c) =>
        {
            if (s.Me(c) is not User u) return Results.Unauthorized();
            var body = await Body(c);
            var domains = Ids(Store.PropNode(body, "DomainIds")).Select(id => s.ManagedDomains(u).FirstOrDefault(d => d.Id == id)).ToList();
            if (domains.Contains(null)) return J("Not a domain you manage.", 403);
            domains.ForEach(d => d.Rdp = Store.PropNode(body, "Configuration")?.DeepClone() as JsonObject);
            return J(true);
        });
        app.MapPost("/api/Connectors/ResetRdpConfiguration", async (HttpContext c) =>
        {
            if (s.Me(c) is not User u) return Results.Unauthorized();
            var ids = Ids(await Body(c));
            var domains = ids.Where(id => id != Guid.Empty).Select(id => s.ManagedDomains(u).FirstOrDefault(d => d.Id == id)).ToList();
            if (domains.Contains(null)) return J("Not a domain you manage.", 403);
            domains.ForEach(d => d.Rdp = null);
            // Guid.Empty stands for the user's own settings ("My Settings").
            if (ids.Contains(Guid.Empty)) u.Rdp = null;
            return J(true);
        });

        app.MapGet("/api/Company/GetNativeBranding", (HttpContext c) =>
            s.Data.Domains.FirstOrDefault(d => d.Id.ToString() == c.Request.Query["domainId"])?.Branding is Branding b
                ? J(new { b.CompanyName, b.Logo }) : J("No branding for this domain.", 404));

        // The RDP file signing service: the content, then its signscope and an HMAC-SHA256 signature with the key.
        app.MapPost("/api/SignRdpContent/SignContent", async (HttpContext c) =>
        {
            var body = await Body(c);
            var key = Store.Prop(body, "signingKey");
            var content = Store.Prop(body, "content");
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(content)) return J("Both the signing key and the content are required.", 400);
            var names = content.Split('\n').Select(l => l.Split(':')[0].Trim()).Where(n => n.Length > 0);
            // Unlike rdpsign, which writes a base64 PKCS#7 signature made with a certificate's
            // private key, this stub signs the content with an HMAC of the given key, so Remote
            // Desktop Connection would not accept the result as a publisher signature.
            var signature = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(content)));
            return J(content.TrimEnd('\r', '\n') + "\r\nsignscope:s:" + string.Join(",", names) + "\r\nsignature:s:" + signature + "\r\n");
        });
    }

    private static List<Guid> Ids(JsonNode node) =>
        (node as JsonArray)?.Select(n => Guid.TryParse(n?.ToString(), out var g) ? g : Guid.Empty).ToList() ?? new List<Guid>();

    private static object UserMachine(Machine m) =>
        new { m.Id, m.Hostname, m.Ip, DNSDomainName = m.Domain, m.IsActive, m.IsPooled, m.IsAzureJoined, m.ReportedBy };

    private static JsonObject PublishedApp(Store s, App a) => new()
    {
        ["ResourceId"] = a.Id, ["MachineId"] = s.MachineOf(a)?.Id, ["Name"] = a.Name, ["PooledGroupName"] = a.PooledGroupName, ["Icon"] = a.Icon,
        ["IsActive"] = s.MachineOf(a)?.IsActive ?? false, ["CanCreateShortcut"] = a.CanCreateShortcut,
    };

    /// <summary>
    /// One page of the items that contain the search text; query: search (or searchText, query, q),
    /// page (or pageNumber, currentPage) from 1, pageSize (default 10). Paging data goes in X-Pagination.
    /// </summary>
    private static IResult Page<T>(HttpContext c, Store s, User u, IEnumerable<T> items, Func<T, string> text, Func<T, object> map)
    {
        var q = c.Request.Query;
        string First(params string[] keys) => keys.Select(k => q[k].ToString()).FirstOrDefault(v => v.Length > 0);
        var search = First("search", "searchText", "query", "q");
        var page = Math.Max(1, int.TryParse(First("page", "pageNumber", "currentPage"), out var p) ? p : 1);
        var size = Math.Max(1, int.TryParse(First("pageSize"), out var z) ? z : 10);
        var found = items.Where(i => string.IsNullOrEmpty(search) || text(i).Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();
        var pages = (found.Count + size - 1) / size;
        string Link(int n) => n < 1 || n > pages ? null
            : c.Request.Path + QueryString.Create(q.Where(kv => kv.Key != "page" && kv.Key != "pageNumber" && kv.Key != "currentPage")
                .Select(kv => KeyValuePair.Create(kv.Key, kv.Value.ToString())).Append(KeyValuePair.Create("page", n.ToString()))).Value;
        c.Response.Headers["X-Pagination"] = JsonSerializer.Serialize(new
        {
            AssignedMachinesCount = s.AssignedMachines(u).Count(), AllMachinesCount = s.DomainMachines(u).Concat(s.CustomerMachines(u)).Concat(s.PersonalMachines(u)).Count(),
            AllAppsCount = s.AssignedApps(u).Count(), AllDomainsCount = s.CustomerDomains(u).Count(), TotalCount = found.Count,
            PreviousPageLink = Link(page - 1), NextPageLink = Link(page + 1), PageSize = size, CurrentPage = page, TotalPages = pages,
        }, Store.Wire);
        return J(found.Skip((page - 1) * size).Take(size).Select(map));
    }
}

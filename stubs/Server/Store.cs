// Stand-in for the FenleLio web service: its data (read from data.json), the state it keeps while
// running (sessions, issued pins, attempt counters, connections and seats) and the outbox where SMS
// and mail codes are "sent".
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Stubs.Server;

/// <summary>
/// Holds the server's records and the state it keeps while running, all in memory. The constructor
/// reads Data from data.json, matching property names without regard to case and reading enums as
/// strings, then imports the RSA key for hybrid payloads from a PEM file in the same folder.
/// Sessions are looked up by a random cookie token. Issued pins sit in a list that Take prunes of
/// expired entries, and each issued code is appended as one line to the outbox file. Relay
/// bookkeeping counts open connections against each domain's Seats under Gate.
/// </summary>
public enum MfaType { None, Authenticator, Sms, Email }

public class Data
{
    public List<Country> Countries { get; set; } = new();
    public JsonObject DefaultRdp { get; set; }
    public List<Domain> Domains { get; set; } = new();
    public List<User> Users { get; set; } = new();
    public List<Machine> Machines { get; set; } = new();
    public List<App> Apps { get; set; } = new();
}

public class Country { public string Code { get; set; } public string Name { get; set; } public string DialCode { get; set; } }
public class Sentry { public string HostName { get; set; } public string Version { get; set; } public DateTimeOffset LastResponse { get; set; } public bool IsOnline { get; set; } }
public class Branding { public string CompanyName { get; set; } public string Logo { get; set; } public DateTime? UpdatedAt { get; set; } }

public class Domain
{
    public Guid Id { get; set; }
    public string DnsName { get; set; }
    public string Parent { get; set; }
    public int Origin { get; set; }
    public int Status { get; set; }
    public string ActivationCode { get; set; }
    public int Seats { get; set; }
    public bool IsFree { get; set; }
    public bool MfaRequired { get; set; }
    public bool CanHaveTrustedDevice { get; set; }
    public int TrustedDeviceExpirationDays { get; set; }
    public bool AzureStaySignedIn { get; set; }
    public bool PasswordReset { get; set; }
    public bool ResetMfa { get; set; }
    public bool RememberMe { get; set; }
    public bool AppPublishing { get; set; }
    public List<Sentry> Sentries { get; set; } = new();
    public Branding Branding { get; set; }
    public JsonObject Rdp { get; set; }
    public bool IsOnPremise => (Origin & 1) != 0;
    // A domain not activated yet has no sentry: its admin signs in without Active Directory.
    public bool AdReachable => !IsOnPremise || Status != 1 || Sentries.Any(s => s.IsOnline);
}

public class User
{
    public Guid Id { get; set; }
    public string Username { get; set; }
    public string Email { get; set; }
    public string DisplayName { get; set; }
    public string Password { get; set; }
    public string[] Roles { get; set; } = Array.Empty<string>();
    public string Domain { get; set; }
    public MfaType MfaType { get; set; }
    public string Phone { get; set; }
    public int DialCode { get; set; }
    public string TrustedDeviceId { get; set; }
    public bool PasswordExpired { get; set; }
    public bool Blocked { get; set; }
    public bool SpApproved { get; set; }
    public bool CustomerElements { get; set; }
    public bool EulaAccepted { get; set; }
    public bool SkipPhoneSetup { get; set; }
    public int PersonalMachineLimit { get; set; }
    public string[] CustomerDomains { get; set; }
    public JsonObject Rdp { get; set; }

    // Counters kept while the server runs.
    [JsonIgnore] public int FailedLogins, CodeRequests, ResetAttempts, MfaResetAttempts;
    [JsonIgnore] public DateTime LastMfaRequest;
    [JsonIgnore] public bool ResetVerified;

    public bool Is(params string[] roles) => Roles.Any(r => roles.Contains(r, StringComparer.OrdinalIgnoreCase));
    public bool IsAdmin => Is("fenlelioadmin", "mspadmin", "SpTechAdmin", "spadminnotactivated", "CustomerAdmin");
    public bool IsTech => Is("msptechnician");
}

public class Machine
{
    public Guid Id { get; set; }
    public string Hostname { get; set; }
    public string Ip { get; set; }
    public string Domain { get; set; }
    public string Owner { get; set; }
    public string[] Assigned { get; set; } = Array.Empty<string>();
    public int Groups { get; set; }
    public bool IsActive { get; set; }
    public bool IsPooled { get; set; }
    public bool IsServer { get; set; }
    public bool IsAzureJoined { get; set; }
    public int ReportedBy { get; set; }
    public string Relay { get; set; }
}

public class App
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Machine { get; set; }
    public string Path { get; set; }
    public string Args { get; set; }
    public string PooledGroupName { get; set; }
    public string Icon { get; set; }
    public string[] Assigned { get; set; } = Array.Empty<string>();
    public int Groups { get; set; }
    public bool CanCreateShortcut { get; set; }
}

/// <summary>A code the server issued: sign-in pin, reset code, setup code. Hash is set for those handed out as a hash.</summary>
public class Pin
{
    public Guid UserId;
    public string Purpose, Code, Hash, Channel, Target;
    public int DialCode;
    public DateTime Expires;
}

/// <summary>One connector link: its credentials, and the seat it holds while a relay connection of it is open.</summary>
public class Connection
{
    public string Id, Key, AppName, RelayKey;
    public Guid MachineId, UserId, HybridId;
    public DateTime Created;
    public int Open;
    public bool Used;
}

public class Session { public Guid? Pending, User; }

public class Settings
{
    public string DataDir, Outbox;
    public int RelayPort, MaxAttempts = 5, MaxCodeRequests = 5, MfaRequestIntervalSeconds = 10, RapidClickSeconds = 5, SeatHoldSeconds = 120, PinLifetimeSeconds = 300;
}

public class Store
{
    public const string Cookie = "stub.session";
    public static readonly JsonSerializerOptions FileJson = new() { PropertyNameCaseInsensitive = true, Converters = { new JsonStringEnumConverter() } };
    public static readonly JsonSerializerOptions Wire = new()
    {
        PropertyNamingPolicy = null, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    public readonly Data Data;
    public readonly Settings Settings;
    public readonly RSA HybridKey = RSA.Create();
    public readonly byte[] SecretKey = RandomNumberGenerator.GetBytes(32);
    public readonly Dictionary<string, Session> Sessions = new();
    public readonly List<Pin> Pins = new();
    public readonly Dictionary<string, Connection> Connections = new();
    public readonly Dictionary<(Guid, Guid, string), DateTime> LastLinks = new();
    /// <summary>Serializes every API request and relay bookkeeping, so handlers need no locks of their own.</summary>
    public readonly SemaphoreSlim Gate = new(1, 1);
    public int RelayPort;
    public SignalR Hub;

    public Store(Settings settings)
    {
        Settings = settings;
        Data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(settings.DataDir, "data.json")), FileJson);
        HybridKey.ImportFromPem(File.ReadAllText(Path.Combine(settings.DataDir, "hybrid_private.pem")));
    }

    public User UserByName(string name) => Data.Users.FirstOrDefault(u => string.Equals(u.Username, name, StringComparison.OrdinalIgnoreCase) || string.Equals(u.Email, name, StringComparison.OrdinalIgnoreCase));
    public User UserById(Guid id) => Data.Users.FirstOrDefault(u => u.Id == id);
    public User UserById(string id) => Guid.TryParse(id, out var g) ? UserById(g) : null;
    public Domain DomainOf(User u) => DomainByName(u?.Domain);
    public Domain DomainByName(string name) => Data.Domains.FirstOrDefault(d => string.Equals(d.DnsName, name, StringComparison.OrdinalIgnoreCase));
    public Domain DomainOf(Machine m) => DomainByName(m.Domain);
    public Machine MachineOf(App a) => Data.Machines.FirstOrDefault(m => string.Equals(m.Hostname, a.Machine, StringComparison.OrdinalIgnoreCase));

    // ---- session ----
    public Session SessionOf(HttpContext c, bool create = false)
    {
        if (c.Request.Cookies.TryGetValue(Cookie, out var token) && Sessions.TryGetValue(token, out var s))
        {
            return s;
        }

        if (!create)
        {
            return null;
        }

        token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        Sessions[token] = s = new Session();
        c.Response.Cookies.Append(Cookie, token, new CookieOptions { HttpOnly = true, Secure = true, Path = "/" });
        return s;
    }

    /// <summary>The signed-in user, or null (the caller answers 401).</summary>
    public User Me(HttpContext c) => SessionOf(c)?.User is Guid id ? UserById(id) : null;

    /// <summary>The user whose sign-in was last validated in this session, else the signed-in one.</summary>
    public User PendingOrMe(HttpContext c) => SessionOf(c)?.Pending is Guid id ? UserById(id) : Me(c);

    public void SignIn(HttpContext c, User u)
    {
        SessionOf(c, true).User = u.Id;
        u.FailedLogins = 0;
        u.CodeRequests = 0;
    }

    // ---- pins and the outbox ----
    public Pin Issue(User u, string purpose, MfaType channel, string target = null, int dialCode = 0)
    {
        var pin = new Pin
        {
            UserId = u.Id, Purpose = purpose, Code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6"),
            Hash = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(),
            Channel = channel.ToString(), DialCode = dialCode,
            Target = target ?? (channel == MfaType.Email ? u.Email : channel == MfaType.Sms ? $"+{u.DialCode}{u.Phone}" : u.Username),
            Expires = DateTime.UtcNow.AddSeconds(Settings.PinLifetimeSeconds),
        };
        Pins.Add(pin);
        var outboxTarget = channel == MfaType.Sms && dialCode != 0 ? $"+{dialCode}{target}" : pin.Target;
        WriteOutbox(channel == MfaType.Authenticator ? "push" : channel.ToString().ToLowerInvariant(), outboxTarget, pin.Code);
        if (channel == MfaType.Authenticator && purpose == "login")
        {
            Hub?.Push(u.Id, "onApproveSignIn", pin.Code);
        }

        return pin;
    }

    /// <summary>Finds a live pin of the user and purpose (and hash, when given) with that code, and consumes it.</summary>
    public Pin Take(Guid userId, string purpose, string code, string hash = null, bool consume = true)
    {
        Pins.RemoveAll(p => p.Expires < DateTime.UtcNow);
        var pin = Pins.FirstOrDefault(p => p.UserId == userId && p.Purpose == purpose && p.Code == code?.Trim() && (hash == null || p.Hash == hash));
        if (consume)
        {
            Pins.Remove(pin);
        }

        return pin;
    }

    public void WriteOutbox(string channel, string to, string code)
    {
        lock (Settings)
        {
            File.AppendAllText(Settings.Outbox, $"{DateTime.UtcNow:O} {channel} {to} {code}\n");
        }
    }

    // ---- what a user sees ----
    public IEnumerable<Domain> CustomerDomains(User u)
    {
        var own = u.Domain;
        return Data.Domains.Where(d => string.Equals(d.Parent, own, StringComparison.OrdinalIgnoreCase)
            && (u.CustomerDomains == null || u.CustomerDomains.Contains(d.DnsName, StringComparer.OrdinalIgnoreCase)));
    }

    public IEnumerable<Domain> ManagedDomains(User u) =>
        (u.IsAdmin ? new[] { DomainOf(u) } : Array.Empty<Domain>()).Concat(u.IsAdmin || u.IsTech ? CustomerDomains(u) : Array.Empty<Domain>()).Where(d => d != null);

    public IEnumerable<Machine> DomainMachines(User u) => Data.Machines.Where(m => m.Owner == null && string.Equals(m.Domain, u.Domain, StringComparison.OrdinalIgnoreCase));
    public IEnumerable<Machine> AssignedMachines(User u) => Data.Machines.Where(m => m.Assigned.Contains(u.Username, StringComparer.OrdinalIgnoreCase));
    public IEnumerable<Machine> PersonalMachines(User u) => Data.Machines.Where(m => string.Equals(m.Owner, u.Username, StringComparison.OrdinalIgnoreCase));
    public IEnumerable<Machine> CustomerMachines(User u) { var ds = CustomerDomains(u).Select(d => d.DnsName).ToList(); return Data.Machines.Where(m => ds.Contains(m.Domain, StringComparer.OrdinalIgnoreCase)); }
    public IEnumerable<App> AssignedApps(User u) => Data.Apps.Where(a => a.Assigned.Contains(u.Username, StringComparer.OrdinalIgnoreCase));
    public IEnumerable<App> CustomerApps(User u) { var ms = CustomerMachines(u).Select(m => m.Hostname).ToList(); return Data.Apps.Where(a => ms.Contains(a.Machine, StringComparer.OrdinalIgnoreCase)); }

    public bool CanUse(User u, Machine m) =>
        PersonalMachines(u).Concat(AssignedMachines(u)).Concat(u.IsAdmin || u.IsTech ? DomainMachines(u).Concat(CustomerMachines(u)) : Enumerable.Empty<Machine>())
            .Concat(AssignedApps(u).Select(MachineOf)).Contains(m);

    /// <summary>Seats in use on a domain: connections with an open relay connection, and links not yet used within the hold time.</summary>
    public int SeatsInUse(Domain d) => Connections.Values.Count(c =>
        string.Equals(Data.Machines.First(m => m.Id == c.MachineId).Domain, d.DnsName, StringComparison.OrdinalIgnoreCase)
        && (c.Open > 0 || !c.Used && c.Created.AddSeconds(Settings.SeatHoldSeconds) > DateTime.UtcNow));

    /// <summary>
    /// Finds the connection a relay end names and counts it open; null when unknown, or when it comes
    /// back after its tunnel closed and the domain has no free seat any more.
    /// </summary>
    public Connection RelayOpened(Func<Connection, bool> match)
    {
        Gate.Wait();
        try
        {
            var c = Connections.Values.FirstOrDefault(match);
            var d = c == null ? null : DomainOf(Data.Machines.First(m => m.Id == c.MachineId));
            if (c == null || c.Open == 0 && c.Used && d != null && SeatsInUse(d) >= d.Seats)
            {
                return null;
            }

            c.Open++;
            c.Used = true;
            return c;
        }
        finally { Gate.Release(); }
    }

    public void RelayClosed(Connection c)
    {
        Gate.Wait();
        c.Open--;
        Gate.Release();
    }

    // ---- crypto ----
    /// <summary>Opens HybridEncryptedData {Data, Key, Iv}: RSA-OAEP-SHA256 sealed AES-256-CBC key.</summary>
    public string OpenHybrid(JsonNode data)
    {
        var key = HybridKey.Decrypt(Convert.FromBase64String(Prop(data, "Key")), RSAEncryptionPadding.OaepSHA256);
        using var aes = Aes.Create();
        aes.Key = key;
        return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(Prop(data, "Data")), Convert.FromBase64String(Prop(data, "Iv"))));
    }

    /// <summary>Base64(IV || AES-CBC(text)) with the given key.</summary>
    public static string Seal(string text, byte[] key)
    {
        using var aes = Aes.Create();
        aes.Key = key;
        var iv = RandomNumberGenerator.GetBytes(16);
        return Convert.ToBase64String(iv.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), iv)).ToArray());
    }

    public static string Unseal(string sealedText, byte[] key)
    {
        var bytes = Convert.FromBase64String(sealedText);
        using var aes = Aes.Create();
        aes.Key = key;
        return Encoding.UTF8.GetString(aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16)));
    }

    public string MfaToken(User u) => Convert.ToHexString(HMACSHA256.HashData(SecretKey, u.Id.ToByteArray())).Substring(0, 32);

    // ---- small helpers ----
    /// <summary>A property of a JSON object, name matched case-insensitively, as text.</summary>
    public static string Prop(JsonNode node, string name) =>
        node is JsonObject o ? o.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value is JsonNode v
            ? (v is JsonValue jv && jv.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : null : null;

    public static JsonNode PropNode(JsonNode node, string name) =>
        node is JsonObject o ? o.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value : null;

    public static string Mask(string email)
    {
        if (string.IsNullOrEmpty(email) || !email.Contains('@'))
        {
            return null;
        }

        var at = email.IndexOf('@');
        return email[0] + new string('*', Math.Max(at - 1, 1)) + email[at..];
    }

    public static string PhoneMask(string phone) => string.IsNullOrEmpty(phone) ? null : new string('*', Math.Max(phone.Length - 4, 0)) + phone[^Math.Min(4, phone.Length)..];
}

using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Application.Context;
using FenleLio.WindowsConnector;
using Stubs.Server;
using Unity;
using Xunit;

// The client keeps its settings and the signed-in user in static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Jobs
{
    /// <summary>
    /// A fresh stand-in server on loopback and the program joined as its start joins it (settings
    /// folder with the stand-in settings, the container, the prompt); Run types commands at the
    /// prompt and returns what it printed.
    /// </summary>
    public sealed class JobHost : IAsyncDisposable
    {
        /// <summary>
        /// The Azure AD stand-in of every host: AzureAdAuthenticationService builds its MSAL client
        /// once a process, so its authority must stay the same from test to test.
        /// </summary>
        private static readonly Lazy<Task<StubServer>> AzureAdServer = new Lazy<Task<StubServer>>(() =>
            StubServer.StartAsync(0, AppContext.BaseDirectory, Path.Combine(Path.GetTempPath(), "fenlelio-tests", "azure-outbox.txt")));

        private readonly StringWriter _output = new StringWriter();

        private JobHost()
        {
        }

        public StubServer Server { get; private set; }
        public string SettingsFolder { get; private set; }
        public IUnityContainer Container { get; private set; }
        public ConsolePrompt Prompt { get; private set; }

        /// <summary>
        /// Extra server settings go as pairs, e.g. "RapidClickSeconds", "3600".
        /// </summary>
        public static async Task<JobHost> StartAsync(params string[] serverSettings)
        {
            var host = new JobHost();
            var folder = Path.Combine(Path.GetTempPath(), "fenlelio-tests", Guid.NewGuid().ToString("N"));
            host.SettingsFolder = Path.Combine(folder, "settings");
            Directory.CreateDirectory(host.SettingsFolder);
            var args = new[] { "--urls", "https://127.0.0.1:0", "--DataDir", AppContext.BaseDirectory, "--Outbox", Path.Combine(folder, "outbox.txt") }
                .Concat(serverSettings.Select((s, i) => i % 2 == 0 ? "--" + s : s)).ToArray();
            host.Server = await StubServer.StartAsync(args);

            var baseUrl = host.Server.BaseUrl;
            var authority = (await AzureAdServer.Value).BaseUrl + "stub-tenant/";
            File.WriteAllText(Path.Combine(host.SettingsFolder, "appsettings.json"),
                "{\"BaseUrl\":\"" + baseUrl + "\",\"Environment\":\"Other\","
                + "\"AzureAd\":{\"ClientId\":\"00000000-0000-0000-0000-000000000000\",\"RedirectUri\":\"http://localhost\",\"Authority\":\"" + authority + "\"},"
                + "\"RdpSigningUrl\":\"" + baseUrl + "api/SignRdpContent/SignContent\"}");

            var stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs"));
            var path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            if (!path.StartsWith(stubs))
            {
                Environment.SetEnvironmentVariable("PATH", string.Join(Path.PathSeparator, Path.Combine(stubs, "mstsc"), Path.Combine(stubs, "xdg-open"), path));
            }

            // The MSAL token cache file of a stay-signed-in domain goes in the test's own folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);

            ApplicationContext.Instance.Flush();
            host.Container = FenleLio.WindowsConnector.Program.CreateContainer(host.SettingsFolder, folder, host._output);
            host.Prompt = host.Container.Resolve<ConsolePrompt>();
            return host;
        }

        /// <summary>
        /// Types each line at the prompt and returns all that the program printed for them.
        /// </summary>
        public async Task<string> Run(params string[] lines)
        {
            var start = _output.GetStringBuilder().Length;
            foreach (var line in lines)
            {
                await Prompt.ExecuteAsync(line);
            }

            return _output.ToString().Substring(start);
        }

        /// <summary>
        /// Signs a data-file user in as the sign-in window does: validation, then password.
        /// </summary>
        public Task<string> SignIn(string user, string password = "Passw0rd!") =>
            Run($"signin {user}", $"login {user} {password}");

        /// <summary>
        /// The code of the last SMS, mail or push the server "sent".
        /// </summary>
        public string LastCode() => File.ReadAllLines(Server.OutboxPath).Last().Split(' ').Last();

        public async ValueTask DisposeAsync()
        {
            await Server.DisposeAsync();
        }
    }
}

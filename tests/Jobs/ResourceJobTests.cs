/*
 * Covers the resource jobs: lists, the list cache, sessions, connector links and arguments, RDP
 * settings, app parameters, branding and RDP file signing. Most tests sign in through SignInAsync,
 * which the shortcut tests also reuse, then run one command and parse its JSON. Names turns a list
 * result into one comma-joined string, so a single assertion checks both the members and their
 * order. Some tests edit host.Server.Store between commands to show what is cached and what is
 * read again. Connection tests check both the printed session answer and the connection record the
 * server kept.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Application.Context;
using Application.Services.MachinesApi;
using Application.User;
using Common.Enums;
using Domain.Rdp;
using Newtonsoft.Json.Linq;
using Unity;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>
    /// Jobs 13-22: lists, cache, sessions through both relays, connector arguments, RDP settings,
    /// RemoteApp parameters and signing, branding; and the connection mistakes.
    /// </summary>
    public class ResourceJobTests
    {
        private const string Admin = "admin@msp.example";
        private const string Dc01 = "c0000000-0000-0000-0000-000000000001";

        /// <summary>Signs in through the prompt, asking the server for the MFA code first when the user has MFA.</summary>
        internal static async Task SignInAsync(JobHost host, string user)
        {
            // signin fills ApplicationContext.Instance with the user's MFA type and id, and the
            // check below depends on both.
            await host.Run($"signin {user}");
            var pin = string.Empty;
            // A user without MFA keeps an empty pin, so login receives only the user and the
            // password.
            if (ApplicationContext.Instance.MfaType != MfaType.None)
            {
                // The code is requested through the user service directly, and host.LastCode()
                // then reads what the test server sent.
                await host.Container.Resolve<IUserService>().RequestMfaCodeAsync(ApplicationContext.Instance.UserId);
                // The leading space makes the pin a third argument after the password.
                pin = " " + host.LastCode();
            }

            // A "UserInfo" object in the output shows that login succeeded. A refusal prints an
            // exception line instead.
            Assert.Contains("\"UserInfo\":{", await host.Run($"login {user} Passw0rd!{pin}"));
        }

        /// <summary>
        /// Reads the "Result" array, keeps the items that pass the optional filter (all of them
        /// when it is null) and joins one field per item. An empty result gives "". For example,
        /// three desktops where only HOME-PC1 is active give "HOME-PC1" when filtered on IsActive.
        /// </summary>
        private static string Names(JToken list, string field, Func<JToken, bool> where = null) =>
            string.Join(",", list["Result"].Where(where ?? (_ => true)).Select(item => (string)item[field]));

        [Theory]
        [InlineData("personal@home.example", "HOME-PC1,HOME-PC2,HOME-PC3", "HOME-PC1")] // personal list, limit 1 deactivates the rest
        [InlineData("lockme@msp.example", "CUST-WS01", "CUST-WS01")] // user role: assigned desktops
        [InlineData("custadmin@customer.example", "CUST-WS01,CUST-APP02", "CUST-WS01,CUST-APP02")] // other roles: the domain's list
        [InlineData("notactivated@new.example", "", "")] // domain not activated
        [InlineData("free@free.example", "", "")] // no sentries
        public async Task Desktops_follow_role_domain_sentries_and_machine_limit(string user, string hostnames, string active)
        {
            await using var host = await JobHost.StartAsync();
            await SignInAsync(host, user);

            var desktops = JObject.Parse(await host.Run("desktops"));

            // The full list and the list of active items are checked separately, so the machine
            // limit shows as inactive entries.
            Assert.Equal(hostnames, Names(desktops, "Hostname"));
            Assert.Equal(active, Names(desktops, "Hostname", m => (bool)m["IsActive"]));
        }

        [Theory]
        [InlineData("customer-desktops ?search=SEAT", "Hostname", "SEAT-1,SEAT-2")]
        [InlineData("apps", "Name", "Admin Console")]
        [InlineData("customer-apps", "Name", "Notepad,Calculator,Report Viewer")]
        public async Task Customer_desktops_and_apps_are_listed(string command, string field, string expected)
        {
            await using var host = await JobHost.StartAsync();
            await SignInAsync(host, Admin);

            // The command string can carry a query, such as "?search=SEAT", straight through to
            // the prompt.
            Assert.Equal(expected, Names(JObject.Parse(await host.Run(command)), field));
        }

        [Fact]
        public async Task Customer_domains_tell_whether_they_have_sentries()
        {
            await using var host = await JobHost.StartAsync();
            await SignInAsync(host, Admin);

            // JToken booleans interpolate as "True" or "False", which is why the expected string
            // is capitalised that way.
            var domains = JObject.Parse(await host.Run("domains"))["Result"].Select(d => $"{d["DomainName"]}:{d["HasSentries"]}");

            Assert.Equal("customer.example:True,oneseat.example:True,cloud.example:False", string.Join(",", domains));
        }

        [Fact]
        public async Task Cached_lists_are_served_from_the_barrel_until_the_cache_is_cleared()
        {
            await using var host = await JobHost.StartAsync();
            await SignInAsync(host, Admin);
            // The cache is cleared first so the first "cached" call fills it from the current
            // server data.
            await host.Run("clear-cache");
            Assert.Contains("\"MSP-DC01\"", await host.Run("cached msp"));

            // The hostname is changed directly in the server's store, with no command involved.
            host.Server.Store.Data.Machines.First(m => m.Hostname == "MSP-DC01").Hostname = "MSP-DC01-NEW";

            // The old name still shows, so the list came from the cache and not from the server.
            Assert.Contains("\"MSP-DC01\"", await host.Run("cached msp"));
            Assert.Equal("cleared", (await host.Run("clear-cache")).Trim());
            // After clearing, the list is fetched again and shows the renamed host.
            Assert.Contains("\"MSP-DC01-NEW\"", await host.Run("cached msp"));
        }

        [Theory]
        [InlineData(Dc01, "MSP-DC01: desktop")] // FenleLio relay
        [InlineData("c0000000-0000-0000-0000-000000000002", "MSP-WS02: desktop")] // Azure relay
        public async Task Connect_runs_the_session_through_the_relay(string machineId, string answer)
        {
            await using var host = await JobHost.StartAsync();
            await SignInAsync(host, Admin);

            var output = await host.Run($"connect {machineId}");

            // The relay answer comes first and "session ended" follows it once the session closes.
            Assert.Equal(answer + "\nsession ended", output.Trim().Replace("\r", string.Empty));
            // Single requires that exactly one connection was recorded, and Used shows that the
            // session consumed it.
            Assert.True(host.Server.Store.Connections.Values.Single().Used);
        }

        [Fact]
        public async Task Connect_app_opens_a_RemoteApp_file_with_the_app_parameters()
        {
            await using var host = await JobHost.StartAsync();
            await SignInAsync(host, Admin);

            var output = await host.Run("connect-app e0000000-0000-0000-0000-000000000004");

            Assert.Contains("MSP-DC01: remoteapp C:\\Windows\\System32\\mmc.exe", output);
            // The RDP file is written to the temp folder and named after the connection's key.
            var rdpFile = Path.Combine(Path.GetTempPath(), host.Server.Store.Connections.Keys.Single() + ".rdp");
            Assert.Contains("remoteapplicationcmdline:s:compmgmt.msc", File.ReadAllText(rdpFile));
        }

        [Theory]
        [InlineData(null, true, "MSP-DC01: desktop")]
        [InlineData("Admin Console", false, "MSP-DC01: remoteapp C:\\Windows\\System32\\mmc.exe")]
        public async Task Program_started_with_a_connector_link_or_arguments_connects(string app, bool asLink, string answer)
        {
            await using var host = await JobHost.StartAsync();
            await SignInAsync(host, Admin);
            var api = host.Container.Resolve<IMachinesApiService>();
            // A null app gives a desktop link, and the password is encrypted through the same
            // service before it goes into the link.
            var link = await api.GetConnectorUriAsync(Guid.Parse(Dc01), Admin, await api.SecureEncryptAsync("Passw0rd!"), app);
            // The same link is either passed as one argument or split by FromUri and ToCmdArgs
            // into a flag list, so both start paths are covered.
            var args = asLink ? new[] { link.ToString() } : RdpConnectionParameters.ToCmdArgs(RdpConnectionParameters.FromUri(link));

            Assert.True(await host.Prompt.RunArgumentsAsync(args));
            // The TextWriter resolved from the container captures what the prompt printed.
            Assert.Contains(answer, host.Container.Resolve<TextWriter>().ToString());
        }

        [Fact]
        public async Task Connector_arguments_of_the_wrong_length_are_refused()
        {
            await using var host = await JobHost.StartAsync();

            // Four arguments are refused because only 6, 8 or 10 are accepted, and the refusal is
            // a false return plus a printed exception.
            Assert.False(await host.Prompt.RunArgumentsAsync(new[] { "-connectionId", "X", "-decryptionKey", "Y" }));
            Assert.Contains("RdpConnectionParsingException: Arguments list must contain strictly 6 or 8 or 10 items",
                host.Container.Resolve<TextWriter>().ToString());
        }

        [Theory]
        [InlineData("c0000000-0000-0000-0000-000000000003", "MachineIsOfflineException")] // MSP-OLD03 is offline: 405
        [InlineData("c0000000-0000-0000-0000-000000000007", "NotEnoghLicencesException")] // SEAT-2: the one seat is taken: 403
        [InlineData("c0000000-0000-0000-0000-000000000006", "RapidClicksNotAcceptableException")] // SEAT-1 again at once: 406
        public async Task Connect_refusals_show_as_their_exceptions(string machineId, string exception)
        {
            // Both windows are set to an hour so that the seat hold and the rapid-click block last
            // for the whole test.
            await using var host = await JobHost.StartAsync("RapidClickSeconds", "3600", "SeatHoldSeconds", "3600");
            await SignInAsync(host, Admin);
            var api = host.Container.Resolve<IMachinesApiService>();
            // Taking a link for SEAT-1 in advance occupies the single seat and starts the
            // rapid-click window that the cases rely on.
            await api.GetConnectorUriAsync(Guid.Parse("c0000000-0000-0000-0000-000000000006"), Admin, await api.SecureEncryptAsync("Passw0rd!"));

            // A refused connection prints the exception type followed by a colon.
            Assert.StartsWith(exception + ":", await host.Run($"connect {machineId}"));
        }

        [Theory]
        [InlineData("settings-set", "", "settings", "00000000-0000-0000-0000-000000000000")]
        [InlineData("domain-settings-set", " d0000000-0000-0000-0000-000000000003", "domain-settings d0000000-0000-0000-0000-000000000003", "d0000000-0000-0000-0000-000000000003")]
        public async Task Rdp_settings_are_saved_read_and_reset(string set, string ids, string get, string resetIds)
        {
            await using var host = await JobHost.StartAsync();
            await SignInAsync(host, Admin);

            // The doubled braces give literal JSON braces in the interpolated string, and ids,
            // when present, follow it after a space.
            Assert.Equal("saved", (await host.Run($"{set} {{\"DesktopWidth\":1280,\"SharedDrives\":\"D:\"}}{ids}")).Trim());
            Assert.Contains("\"DesktopWidth\":1280", await host.Run(get));
            Assert.Equal("reset", (await host.Run($"settings-reset {resetIds}")).Trim());
            Assert.DoesNotContain("\"DesktopWidth\":1280", await host.Run(get));
        }

        [Fact]
        public async Task Domain_settings_assigned_and_customer_domains_are_read()
        {
            await using var host = await JobHost.StartAsync();
            await SignInAsync(host, Admin);

            Assert.Contains("\"DesktopWidth\":1440", await host.Run("domain-settings d0000000-0000-0000-0000-000000000002"));
            Assert.Contains("\"DnsName\":\"msp.example\"", await host.Run("assigned-domain"));
            var customers = JArray.Parse(await host.Run("customer-domains")).Select(d => (string)d["DnsName"]);
            // The customer domains must come back in exactly this order.
            Assert.Equal(new[] { "customer.example", "oneseat.example", "cloud.example" }, customers);
        }

        [Theory]
        [InlineData("tech@msp.example", "d0000000-0000-0000-0000-000000000002", "true")] // technician of that customer domain
        [InlineData("corptech@msp.example", "", "false")] // technician without customer domains
        public async Task Is_admin_checks_technicians_against_their_customer_domains(string user, string domainId, string expected)
        {
            await using var host = await JobHost.StartAsync();
            await SignInAsync(host, user);

            // With an empty domainId the command ends in a trailing space and still prints an
            // answer.
            Assert.Equal(expected, (await host.Run($"is-admin {domainId}")).Trim());
        }

        [Theory]
        [InlineData("app-params c0000000-0000-0000-0000-000000000001 Admin Console", "{\"ApplicationPath\":\"C:\\\\Windows\\\\System32\\\\mmc.exe\",\"ApplicationCmdParams\":\"compmgmt.msc\"}")]
        [InlineData("branding d0000000-0000-0000-0000-000000000001", "\"CompanyName\":\"Example MSP\"")]
        public async Task App_parameters_and_branding_are_read_without_signing_in(string command, string expected)
        {
            // No sign-in happens here, so these two reads must work without a session.
            await using var host = await JobHost.StartAsync();

            Assert.Contains(expected, await host.Run(command));
        }

        [Fact]
        public async Task Sign_rdp_appends_the_HMAC_SHA256_signature_of_the_content()
        {
            await using var host = await JobHost.StartAsync();
            var file = Path.Combine(host.SettingsFolder, "app.rdp");
            const string content = "full address:s:127.0.0.1:3389\r\nremoteapplicationprogram:s:notepad\r\n";
            File.WriteAllText(file, content);
            // The expected signature is the Base64 of HMAC-SHA256 over the UTF-8 content, keyed
            // with the UTF-8 bytes of the key argument.
            var signature = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes("k3y"), Encoding.UTF8.GetBytes(content)));

            var output = await host.Run($"sign-rdp {file} k3y");

            // The signed file is printed as the original content followed by a signscope line
            // naming the signed keys in file order, then the signature, each line ending in CRLF.
            Assert.StartsWith(content + "signscope:s:full address,remoteapplicationprogram\r\nsignature:s:" + signature + "\r\n", output);
        }
    }
}

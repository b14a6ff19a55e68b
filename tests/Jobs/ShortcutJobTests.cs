/*
 * Makes a shortcut file through the prompt, then imitates a fresh program start whose only
 * argument is that path. Each test checks the final "Shortcut <status>: <path>" line, and several
 * also check whether the shortcut file and the saved credentials are still there. Between making
 * and opening the shortcut, the handler cases change one thing in the server store, the local
 * credentials or the file itself. StartWithAsync builds a new container on the same settings
 * folder, so the second start sees what the first one wrote, and its output goes to its own
 * StringWriter.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Application.Context;
using Application.Services;
using Application.Services.Credentials;
using Application.Shortcut;
using Domain;
using FenleLio.WindowsConnector;
using Newtonsoft.Json;
using Unity;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>
    /// Job 23: a shortcut made at the prompt, then the program started with its path; each shortcut
    /// handler's case, reached by changing what the shortcut meets.
    /// </summary>
    public class ShortcutJobTests
    {
        private const string Admin = "admin@msp.example";

        /// <summary>Starts the program again on the same settings folder with the path as its argument; returns what it printed.</summary>
        private static async Task<string> StartWithAsync(JobHost host, string path)
        {
            // The shared context is flushed so the second start does not inherit the first start's
            // signed-in user.
            ApplicationContext.Instance.Flush();
            var output = new StringWriter();
            // The new container uses the same settings folder and its parent directory, and its
            // output goes to the local writer.
            var container = Program.CreateContainer(host.SettingsFolder, Path.GetDirectoryName(host.SettingsFolder), output);
            // The result of RunArgumentsAsync is ignored, and the status is read from the printed
            // text instead.
            await container.Resolve<ConsolePrompt>().RunArgumentsAsync(new[] { path });
            return output.ToString();
        }

        private static async Task<string> MakeShortcutAsync(JobHost host, string id)
        {
            await ResourceJobTests.SignInAsync(host, Admin);
            // The shortcut command prints the path of the file it wrote.
            var path = (await host.Run($"shortcut {id}")).Trim();
            // The path is the assertion message, so a failure shows where the file was expected.
            Assert.True(File.Exists(path), path);
            return path;
        }

        [Theory]
        [InlineData("c0000000-0000-0000-0000-000000000001", "MSP-DC01: desktop")]
        [InlineData("e0000000-0000-0000-0000-000000000004", "MSP-DC01: remoteapp C:\\Windows\\System32\\mmc.exe")]
        public async Task Created_shortcut_opens_the_session(string id, string answer)
        {
            await using var host = await JobHost.StartAsync();
            var path = await MakeShortcutAsync(host, id);

            var output = await StartWithAsync(host, path);

            Assert.Contains(answer, output);
            // The status line is always the last thing printed, after the session's own answer.
            Assert.EndsWith($"Shortcut Success: {path}", output.Trim());
            Assert.True(File.Exists(path));
        }

        [Theory]
        [InlineData(null, "Success")]
        [InlineData("11111111-2222-3333-4444-555555555555", "Failed")] // trusted on another device: deleted
        public async Task Azure_user_shortcut_signs_in_silently_and_opens_the_desktop(string trustedDevice, string status)
        {
            await using var host = await JobHost.StartAsync();
            // azure-login is needed so that an Azure account exists for the silent sign-in the
            // shortcut attempts.
            await host.Run("signin azure@cloud.example", "azure-login azure@cloud.example");
            var path = (await host.Run("shortcut c0000000-0000-0000-0000-000000000008")).Trim();
            // The trusted device is set after the shortcut is made, so only the opening step sees
            // it.
            host.Server.Store.Data.Users.First(u => u.Username == "azure@cloud.example").TrustedDeviceId = trustedDevice;

            var output = await StartWithAsync(host, path);
            // The MSAL client and its accounts last as long as the process: sign out for the next test.
            await host.Run("azure-logout azure@cloud.example");

            Assert.Equal(trustedDevice == null, output.Contains("CLOUD-VM1: desktop"));
            Assert.EndsWith($"Shortcut {status}: {path}", output.Trim());
            Assert.Equal(trustedDevice == null, File.Exists(path));
        }

        [Theory]
        [InlineData(false, "Failed")] // ShortcutFileNotFound
        [InlineData(true, "Failed")] // CorruptedShortcutFile: unreadable, deleted
        public async Task Missing_or_unreadable_shortcut_files_are_reported(bool exists, string status)
        {
            await using var host = await JobHost.StartAsync();
            // The file name has the shortcut extension, but nothing valid was written to it.
            var path = Path.Combine(host.SettingsFolder, "MSP-DC01.fenlelio");
            if (exists)
            {
                // Plain text that was never encrypted cannot be read as a shortcut.
                File.WriteAllText(path, "not a shortcut");
            }

            Assert.Equal($"Shortcut {status}: {path}", (await StartWithAsync(host, path)).Trim());
            // A missing file stays missing, and an unreadable one is deleted.
            Assert.False(File.Exists(path));
        }

        [Theory]
        [InlineData("other-device", "Failed", false, false)] // CorruptedShortcutFile: made on another device
        [InlineData("azure-user", "Warning", true, true)] // AzureUserShortcut: silent sign-in impossible
        [InlineData("no-credentials", "Failed", false, false)] // CredentialsNotFound
        [InlineData("unknown-user", "Failed", true, true)] // UserAuthentificationFailed: validation failed, kept to retry
        [InlineData("no-trusted-devices", "Failed", false, true)] // UserAuthentificationFailed: domain forbids trusted devices
        [InlineData("expired", "Warning", true, true)] // ExpiredCredentials
        [InlineData("expired-mfa-required", "Failed", true, true)] // ExpiredCredentials, MFA required but not set up
        [InlineData("trusted-elsewhere", "Failed", false, false)] // RunRdpSession: IncorrectTrustedDevice
        [InlineData("password-changed", "Warning", true, true)] // RunRdpSession: device authentication failed
        [InlineData("machine-offline", "Failed", true, true)] // RunRdpSession: the session could not start
        public async Task Shortcut_handlers_answer_what_changed_since_the_shortcut_was_made(string change, string status, bool shortcutKept, bool credentialsKept)
        {
            await using var host = await JobHost.StartAsync();
            var path = await MakeShortcutAsync(host, "c0000000-0000-0000-0000-000000000001");
            // These are resolved before the switch so the cases below can change them and the
            // checks at the end can read them.
            var credentials = host.Container.Resolve<IShortcutCredentialsService>();
            var admin = host.Server.Store.Data.Users.First(u => u.Username == Admin);
            var domain = host.Server.Store.Data.Domains.First(d => d.DnsName == "msp.example");
            switch (change)
            {
                case "other-device":
                    // A new installation id makes the shortcut look as if it was made on another
                    // device.
                    host.Container.Resolve<ICredentialsManager>().SetInstallationId(Guid.NewGuid().ToString("N"));
                    break;
                case "azure-user":
                    var data = await host.Container.Resolve<IShortcutService>().ReadShortcutAsync(path);
                    data.Username = "azure@cloud.example";
                    // The shortcut is re-encrypted with the container's IEncryption so it stays
                    // readable and only the username differs.
                    File.WriteAllText(path, host.Container.Resolve<IEncryption>().EncryptString(JsonConvert.SerializeObject(data)));
                    break;
                case "no-credentials":
                    // Removing the saved credentials leaves the shortcut with nothing to sign in
                    // with.
                    credentials.TryDeleteCredentials(Admin);
                    break;
                case "unknown-user":
                    // Both the username and the email are renamed so that validating the stored
                    // user fails.
                    admin.Username = admin.Email = "renamed@msp.example";
                    break;
                case "no-trusted-devices":
                    domain.CanHaveTrustedDevice = false;
                    break;
                case "expired":
                case "expired-mfa-required":
                    // The credentials are saved with a creation date 31 days in the past, which
                    // the handler answers as ExpiredCredentials.
                    credentials.TrySaveCredentials(new Credentials { Username = Admin, Password = "Passw0rd!", CreatedAt = DateTime.Now.AddDays(-31) });
                    // Only the "expired-mfa-required" case also makes the domain require MFA.
                    domain.MfaRequired = change == "expired-mfa-required";
                    break;
                case "trusted-elsewhere":
                    admin.TrustedDeviceId = "11111111-2222-3333-4444-555555555555";
                    break;
                case "password-changed":
                    admin.Password = "Changed1!";
                    break;
                case "machine-offline":
                    // Deactivating the machine lets sign-in succeed while the session itself
                    // cannot start.
                    host.Server.Store.Data.Machines.First(m => m.Id == Guid.Parse("c0000000-0000-0000-0000-000000000001")).IsActive = false;
                    break;
            }

            var output = await StartWithAsync(host, path);

            Assert.Equal($"Shortcut {status}: {path}", output.Trim());
            Assert.Equal(shortcutKept, File.Exists(path));
            // TryReadCredentials reports whether the saved credentials for the admin survived the
            // handler.
            Assert.Equal(credentialsKept, credentials.TryReadCredentials(out _, Admin));
        }
    }
}

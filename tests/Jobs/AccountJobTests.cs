/*
 * Drives the account jobs by typing commands at a JobHost prompt, then checks the printed answer
 * and the state seen on a later sign-in or login. Each test starts its own host with `await
 * using`, so its server and prompt are disposed when the test ends. Codes the test server sends
 * are read with host.LastCode() right after the command that caused them. Json comes in statically
 * from SignInJobTests and parses only the last printed line. Flags are read both before and after
 * a command, which shows that the command changed them and that the seed data did not already hold
 * them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Application.Context;
using FenleLio.WindowsConnector;
using Xunit;
using static Tests.Jobs.SignInJobTests;

namespace Tests.Jobs
{
    /// <summary>
    /// Jobs 9-12 of JOBS.md: the licence agreement, password reset and change, MFA setup and MFA
    /// reset, typed at the prompt.
    /// </summary>
    public class AccountJobTests
    {
        [Fact]
        public async Task Eula_is_accepted()
        {
            await using var host = await JobHost.StartAsync();
            var before = Json(await host.SignIn("notactivated@new.example"));

            // The command prints the new acceptance state as plain text, not as JSON.
            var accepted = await host.Run("eula");

            Assert.False((bool)before["UserInfo"]["isEulaAccepted"]);
            Assert.Equal("true", accepted.Trim());
            // Signing in again fetches UserInfo fresh from the server, so the accepted state must
            // have been stored there and not only in the prompt.
            Assert.True((bool)Json(await host.SignIn("notactivated@new.example"))["UserInfo"]["isEulaAccepted"]);
        }

        [Fact]
        public async Task Password_reset_by_authenticator_code_sets_the_new_password()
        {
            await using var host = await JobHost.StartAsync();
            await host.Run("signin reset@customer.example");

            var options = Json(await host.Run("reset-options"));
            // The interpolated code is read when the string is built, after reset-options and
            // before the three commands run. change-password then takes the new password as the
            // old one, which only succeeds if the reset really replaced it.
            var output = await host.Run($"reset-mfa {host.LastCode()}", "reset-password N3wPassw0rd", "change-password N3wPassw0rd Passw0rd!2");

            Assert.True((bool)options["IsResetByMfaAvailable"]);
            // Run joins each command's output with newlines, and removing "\r" keeps the
            // comparison stable whatever line ending the writer uses.
            Assert.Equal("valid\nYour password has been reset.\nchanged", output.TrimEnd().Replace("\r", string.Empty));
        }

        [Fact]
        public async Task Password_reset_by_sms_code_sets_the_new_password()
        {
            await using var host = await JobHost.StartAsync();
            await host.Run("signin reset@customer.example");

            // The command prints a hash that the next command must send back together with the
            // code the server sent.
            var hash = (await host.Run("reset-sms 4321")).Trim();
            var output = await host.Run($"reset-sms-code {hash} {host.LastCode()}", "reset-password N3wPassw0rd");

            // The hash is checked for exactly 32 lowercase hex characters.
            Assert.Matches("^[0-9a-f]{32}$", hash);
            Assert.Equal("valid\nYour password has been reset.", output.TrimEnd().Replace("\r", string.Empty));
        }

        [Fact]
        public async Task Password_reset_email_is_sent()
        {
            await using var host = await JobHost.StartAsync();
            await host.Run("signin reset@customer.example");

            var output = await host.Run("reset-email true");

            Assert.Equal("sent", output.Trim());
            // The spaces around the address keep a longer address that merely contains it from
            // matching the last outbox line.
            Assert.Contains(" email reset@customer.example ", File.ReadAllLines(host.Server.OutboxPath).Last());
        }

        [Fact]
        public async Task Expired_password_is_changed_then_signs_in()
        {
            await using var host = await JobHost.StartAsync();
            await host.Run("signin expired@msp.example");

            // The arguments are the old password followed by the new one, and the signed-in user's
            // password has expired.
            var changed = await host.Run("change-password Passw0rd! N3wPassw0rd");

            Assert.Equal("changed", changed.Trim());
            // Logging in with the new password and getting a role back shows that the change was
            // saved on the server.
            Assert.Equal("CustomerUser", (string)Json(await host.Run("login expired@msp.example N3wPassw0rd"))["ApplicationRole"]);
        }

        [Fact]
        public async Task Phone_setup_for_password_reset_is_skipped()
        {
            await using var host = await JobHost.StartAsync();
            var before = Json(await host.SignIn("admin@msp.example"));

            var skipped = await host.Run("skip-phone-setup");

            Assert.True((bool)before["UserInfo"]["ShouldSetupPhoneForPasswordReset"]);
            Assert.Equal("skipped", skipped.Trim());
            Assert.False((bool)Json(await host.SignIn("admin@msp.example"))["UserInfo"]["ShouldSetupPhoneForPasswordReset"]);
        }

        [Fact]
        public async Task Mfa_setup_by_email_code()
        {
            await using var host = await JobHost.StartAsync();
            Assert.True((bool)Json(await host.SignIn("setup@mfa.example"))["UserInfo"]["mustSetupMfa"]);

            // An address without a dotted domain is refused, and the prompt prints the exception
            // name and message instead of throwing.
            Assert.Equal("NotValidUserInputException: Entered email address is not valid.", (await host.Run("mfa-email setup@mfa")).Trim());
            // The verification address differs from the account's own email, and the PinHash from
            // the answer goes into mfa-set.
            var code = Json(await host.Run("mfa-email setup+mfa@mfa.example"));
            // mfa-set takes the MFA type, the hash and the code, in that order.
            var set = await host.Run($"mfa-set Email {code["PinHash"]} {host.LastCode()}");

            Assert.Equal("true", set.Trim());
            Assert.True((bool)Json(await host.Run("signin setup@mfa.example"))["IsMfaSetup"]);
        }

        [Fact]
        public async Task Mfa_setup_by_sms_with_a_dial_code_from_the_countries()
        {
            await using var host = await JobHost.StartAsync();
            await host.SignIn("setup@mfa.example");

            // Single throws if "DE" is missing or listed twice, so the test also depends on the
            // country list having one entry for it.
            var dial = (string)Json(await host.Run("countries")).Single(c => (string)c["CountryAbbreviation"] == "DE")["DialCode"];
            var hash = Json(await host.Run($"mfa-sms 5557654321 {dial}"))["PinHash"];
            var code = host.LastCode();
            // verify-sms and mfa-set share one hash and code and run as two commands, and each
            // prints "true" on its own line.
            var output = await host.Run($"verify-sms 5557654321 {dial} {hash} {code}", $"mfa-set Sms {hash} {code}");

            Assert.Equal("49", dial);
            Assert.Equal("true\ntrue", output.TrimEnd().Replace("\r", string.Empty));
            Assert.True((bool)Json(await host.Run("signin setup@mfa.example"))["IsMfaSetup"]);
            // The phone mask must end with the last four digits of the number that was set up.
            Assert.EndsWith("4321", ApplicationContext.Instance.PhoneMask);
        }

        [Fact]
        public async Task Mfa_setup_wait_receives_the_authenticator_set_up_elsewhere()
        {
            await using var host = await JobHost.StartAsync();
            // The mfaToken from UserInfo stands in as the hash argument of the second prompt's
            // mfa-set.
            var token = (string)Json(await host.SignIn("setup@mfa.example"))["UserInfo"]["mfaToken"];

            // This is not awaited, so the wait command runs while the loop below acts as the other
            // device.
            var wait = host.Run("mfa-setup-wait");
            // The authenticator app sets the MFA up from another device, here a second prompt; it
            // repeats until the waiting prompt's hub registration has seen one.
            var phone = new ConsolePrompt(host.Container, new StringWriter());
            while (!wait.IsCompleted)
            {
                Assert.True(await phone.ExecuteAsync($"mfa-set Authenticator {token} 0"));
                // Each round waits at most 100 ms, so mfa-set is sent again until the wait ends.
                // The shown code sets no overall time limit on this loop.
                await Task.WhenAny(wait, Task.Delay(100));
            }

            // The finished wait prints the MFA type it received.
            Assert.Equal("Authenticator", (await wait).Trim());
        }

        [Fact]
        public async Task Mfa_reset_by_sms_code_lets_the_user_sign_in_without_a_pin()
        {
            await using var host = await JobHost.StartAsync();
            await host.Run("signin user@customer.example");

            // The argument goes to the reset command, and the printed hash is what mfa-reset needs
            // together with the code sent.
            var hash = (await host.Run("mfa-reset-phone 1234")).Trim();
            var reset = await host.Run($"mfa-reset {hash} {host.LastCode()}");

            Assert.Equal("reset", reset.Trim());
            // Signing in again after the reset returns a role, which shows that MFA no longer
            // blocks this user.
            Assert.Equal("CustomerUser", (string)Json(await host.SignIn("user@customer.example"))["ApplicationRole"]);
        }
    }
}

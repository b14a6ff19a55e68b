/*
 * Covers sign-in through the prompt: validation, login with a pin, push approval, the
 * authenticator check, trusted devices, Azure sign-in, logout and the refusals. Each test starts
 * its own JobHost and checks either printed JSON or ApplicationContext.Instance, the shared
 * context that commands fill. Json is also imported by the other job test classes to read a
 * command's result. Tests that chain several commands in one Run rely on their outputs arriving as
 * separate lines in order.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Application.Context;
using Application.Services.Credentials;
using Newtonsoft.Json.Linq;
using Unity;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>
    /// Jobs 2-8 of JOBS.md (sign-in, MFA pin, push approval, authenticator, trusted device, Azure AD,
    /// sign-out) and the sign-in mistakes, typed at the prompt.
    /// </summary>
    public class SignInJobTests
    {
        /// <summary>The JSON the last command printed.</summary>
        internal static JToken Json(string output) => JToken.Parse(output.TrimEnd().Split('\n').Last());

        [Fact]
        public async Task Signin_validation_fills_the_context()
        {
            await using var host = await JobHost.StartAsync();

            var result = Json(await host.Run("signin user@customer.example"));

            Assert.Equal("a0000000-0000-0000-0000-000000000010", (string)result["UserId"]);
            Assert.True((bool)result["IsMfaEnabled"]);
            // signin also stores the user id in the shared context, and later commands read it
            // from there.
            Assert.Equal(Guid.Parse("a0000000-0000-0000-0000-000000000010"), ApplicationContext.Instance.UserId);
            Assert.Contains("1234", ApplicationContext.Instance.PhoneMask);
        }

        [Fact]
        public async Task Login_with_sms_pin_and_remember_me_keeps_the_credentials()
        {
            await using var host = await JobHost.StartAsync();
            // mfa-code asks the server to send the SMS code so that host.LastCode() can read it
            // next.
            await host.Run("signin user@customer.example", "mfa-code");

            var output = await host.Run($"login user@customer.example Passw0rd! {host.LastCode()} true");

            Assert.Equal("CustomerUser", (string)Json(output)["ApplicationRole"]);
            var credentials = host.Container.Resolve<ICredentialsManager>().GetCredentials();
            Assert.Equal("user@customer.example", credentials.Username);
        }

        [Fact]
        public async Task Push_approval_brings_the_pin_through_the_hub_and_signs_in_with_it()
        {
            await using var host = await JobHost.StartAsync();
            await host.Run("signin push@msp.example");

            // The push command waits for approval through the hub and prints the status together
            // with the pin that arrived.
            var push = Json(await host.Run("mfa-push"));

            Assert.Equal("Completed", (string)push["status"]);
            // The pin that came through the hub must match the last code the test server issued.
            Assert.Equal(host.LastCode(), (string)push["pin"]);
            Assert.Equal("SpAdmin", (string)Json(await host.Run($"login push@msp.example Passw0rd! {push["pin"]}"))["ApplicationRole"]);
        }

        [Theory]
        [InlineData("push@msp.example", "true")]
        [InlineData("admin@msp.example", "false")]
        [InlineData("nobody@msp.example", "true")]
        public async Task Authenticator_check_answers_per_user(string email, string expected)
        {
            await using var host = await JobHost.StartAsync();

            Assert.Equal(expected, (await host.Run($"authenticator {email}")).Trim());
        }

        [Fact]
        public async Task Trusted_device_login_is_refused_until_this_device_is_set()
        {
            await using var host = await JobHost.StartAsync();
            // device-id prints two ids, and they must name the same device.
            var ids = Json(await host.Run("device-id"));
            Assert.Equal(Guid.Parse((string)ids[0]), Guid.Parse((string)ids[1]));

            // Before device-set, a trusted-device login answers IncorrectTrustedDevice.
            var refused = Json(await host.Run("signin trusted@msp.example", "trusted-login trusted@msp.example Passw0rd!"));
            // A full sign-in is needed before device-set can register this device.
            await host.SignIn("trusted@msp.example");
            var set = await host.Run("device-set");
            var accepted = Json(await host.Run("trusted-login trusted@msp.example Passw0rd!"));

            Assert.Equal("IncorrectTrustedDevice", (string)refused["Value"]);
            Assert.Equal("true", set.Trim());
            Assert.Equal("OK", (string)accepted["Value"]);
            // An accepted trusted-device login also sets the user name in the shared context.
            Assert.Equal("trusted@msp.example", ApplicationContext.Instance.UserName);
        }

        [Fact]
        public async Task Azure_sign_in_keeps_the_account_until_sign_out_and_refuses_other_users()
        {
            await using var host = await JobHost.StartAsync();
            await host.Run("signin azure@cloud.example");

            var login = Json(await host.Run("azure-login azure@cloud.example"));
            // Silent sign-in succeeds only while the account from azure-login is still held.
            var silent = await host.Run("azure-silent azure@cloud.example");
            var logout = await host.Run("azure-logout azure@cloud.example");
            var silentAfterLogout = await host.Run("azure-silent azure@cloud.example");
            await host.Run("signin admin@msp.example");
            var refused = await host.Run("azure-login admin@msp.example");

            Assert.Equal("azure@cloud.example", (string)login["email"]);
            Assert.Equal("true", silent.Trim());
            Assert.Equal("signed out", logout.Trim());
            Assert.Equal("false", silentAfterLogout.Trim());
            Assert.StartsWith("MsalServiceException: ", refused);
            Assert.Null(ApplicationContext.Instance.UserInfo);
        }

        [Fact]
        public async Task Logout_ends_the_session()
        {
            await using var host = await JobHost.StartAsync();
            await host.SignIn("admin@msp.example");

            // After logout, skip-phone-setup fails with SessionExpiredException, which shows the
            // session is really gone.
            var output = await host.Run("logout", "skip-phone-setup");

            Assert.StartsWith("signed out", output);
            Assert.Contains("SessionExpiredException", output);
            // Logout leaves the user name empty rather than null.
            Assert.Equal(string.Empty, ApplicationContext.Instance.UserName);
        }

        [Theory]
        [InlineData("nobody@msp.example", "LoginException: Invalid login email address.")]
        [InlineData("blocked@msp.example", "LimitedAccessException: Blocked account from login")]
        [InlineData("remote@msp.example", "LoginException: Invalid login email address")]
        public async Task Signin_refuses_unknown_blocked_and_refused_role(string user, string expected)
        {
            await using var host = await JobHost.StartAsync();

            // The refusal is printed as the exception name and message, with no JSON.
            Assert.Equal(expected, (await host.Run($"signin {user}")).TrimEnd());
        }

        [Theory]
        [InlineData("admin@msp.example", "Wrong0ne!", "NotValidUserInputException: Entered password is incorrect.")]
        [InlineData("expired@msp.example", "Passw0rd!", "PasswordExpiredException: Your password has expired.")]
        [InlineData("user@customer.example", "Passw0rd! 000000", "NotValidUserInputException: Entered One Time Password is incorrect.")]
        public async Task Login_refuses_wrong_password_expired_password_and_wrong_pin(string user, string password, string expected)
        {
            await using var host = await JobHost.StartAsync();
            await host.Run($"signin {user}");

            // StartsWith allows more output after the exception line.
            Assert.StartsWith(expected, await host.Run($"login {user} {password}"));
            Assert.Null(ApplicationContext.Instance.UserInfo);
        }

        [Fact]
        public async Task Too_many_wrong_passwords_lock_the_sign_in()
        {
            // MaxAttempts is set to 2, so the second wrong password already reaches the limit.
            await using var host = await JobHost.StartAsync("MaxAttempts", "2");
            await host.Run("signin lockme@msp.example");

            // The third login uses the right password and is still refused, so the lock holds
            // regardless of the password.
            var output = await host.Run("login lockme@msp.example Wrong0ne!", "login lockme@msp.example Wrong0ne!", "login lockme@msp.example Passw0rd!");

            var lines = output.TrimEnd().Split('\n');
            Assert.StartsWith("NotValidUserInputException: ", lines[0]);
            Assert.StartsWith("AttemptsLimitExceededException: ", lines[1]);
            Assert.StartsWith("AttemptsLimitExceededException: ", lines[2]);
        }
    }
}

// Stand-in for the FenleLio web service: sign-in (password + MFA pin, Azure AD token, trusted
// device), user data, MFA setup and reset, password reset and change, as LoginApiService,
// TrustedDeviceApiSevice, SetupMfaApiService, ResetMfaApiService and PasswordManagementApiService call them.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Stubs.Server;

public static class AuthApi
{
    private const string TooManyCodes = "Too many verification codes were requested. Please try again later.";
    private const string TooManyAttempts = "The maximum number of attempts was exceeded.";

    public static IResult J(object o, int status = 200) => Results.Json(o, Store.Wire, statusCode: status);

    public static async Task<JsonNode> Body(HttpContext c) => await JsonNode.ParseAsync(c.Request.Body);

    public static void Map(WebApplication app, Store s)
    {
        var max = s.Settings.MaxAttempts;

        app.MapPost("/api/auth/performsigninvalidation", async (HttpContext c) =>
        {
            var u = s.UserByName((await c.Request.ReadFormAsync())["domainusername"]);
            if (u == null) return J("Unknown user.", 400);
            if (u.Blocked) return J("The account is blocked.", 403);
            s.SessionOf(c, true).Pending = u.Id;
            var d = s.DomainOf(u);
            return J(new
            {
                DomainId = d?.Id ?? Guid.Empty, UserId = u.Id, EmailMask = Store.Mask(u.Email),
                ArePushNotificationsEnabled = u.MfaType == MfaType.Authenticator, IsMfaPinSetup = u.MfaType != MfaType.None,
                IsFreeDomain = d?.IsFree ?? false, u.Roles, IsMfaEnabled = u.MfaType != MfaType.None || d?.MfaRequired == true,
                CanHaveTrustedDevice = d?.CanHaveTrustedDevice ?? false, TrustedDeviceExpirationDays = d?.TrustedDeviceExpirationDays ?? 0,
                IsAzureAdStaySignedInEnabled = d?.AzureStaySignedIn ?? false, IsAdPasswordResetAvailable = d?.PasswordReset ?? false,
                IsBrandingActive = d?.Branding != null, IsPhoneSetup = !string.IsNullOrEmpty(u.Phone),
                IsResetMfaAvailable = d?.ResetMfa == true && !string.IsNullOrEmpty(u.Phone), PhoneMask = Store.PhoneMask(u.Phone),
                DomainOrigin = d?.Origin ?? 0, BrandingUpdatedAt = d?.Branding?.UpdatedAt, u.MfaType, IsRememberMeEnabled = d?.RememberMe ?? false,
            });
        });

        app.MapPost("/api/auth/authenticateuser", async (HttpContext c) =>
        {
            var f = await c.Request.ReadFormAsync();
            var u = s.UserByName(f["username"]);
            return Authenticate(s, c, u, f["password"], () =>
                u.MfaType == MfaType.None || s.Take(u.Id, "login", f["mfapin"]) != null ? null
                    : Failed(s, u, "Entered One Time Password is incorrect.", 2));
        });

        app.MapPost("/api/auth/AuthenticateWithTrustedDevice", async (HttpContext c) =>
        {
            var body = await Body(c);
            var u = s.UserByName(Store.Prop(body, "username"));
            if (u != null && s.DomainOf(u)?.CanHaveTrustedDevice != true) return J("Trusted devices are not allowed for this domain.", 406);
            JsonNode plain;
            try { plain = JsonNode.Parse(s.OpenHybrid(Store.PropNode(body, "encryptedData"))); }
            catch (Exception) { return J("The encrypted data cannot be read.", 400); }

            var device = Store.Prop(plain, "deviceId");
            if (string.IsNullOrEmpty(device)) return J("The device id is missing.", 400);
            return Authenticate(s, c, u, Store.Prop(plain, "password"), () =>
            {
                if (u.TrustedDeviceId != null && !SameDevice(u.TrustedDeviceId, device))
                {
                    return J(new { CanLogin = false, IncorrectTrustedDeviceId = true });
                }

                // The first device a user signs in with becomes the trusted one.
                u.TrustedDeviceId ??= device;
                return null;
            });
        });

        app.MapPost("/api/auth/AzureAdAuthenticate", async (HttpContext c) =>
        {
            var body = await Body(c);
            var u = s.UserByName(Store.Prop(body, "userName"));
            if (u == null || (s.DomainOf(u)?.Origin & 2) == 0) return J("Not an Azure AD user.", 400);
            if (u.Blocked) return J("The account is blocked.", 403);
            string token;
            try { token = s.OpenHybrid(Store.PropNode(body, "token")); }
            catch (Exception) { return J("The token cannot be read.", 400); }

            if (!TokenNames(token, u)) return J(Login(false, "The token does not belong to this user."));
            s.SignIn(c, u);
            return J(Login(true, null));
        });

        app.MapPost("/api/auth/logout", (HttpContext c) =>
        {
            if (s.Me(c) == null) return Results.Unauthorized();
            var session = s.SessionOf(c);
            session.User = session.Pending = null;
            return J(true);
        });

        app.MapGet("/api/auth/RequestMfaCode", (HttpContext c) =>
        {
            var u = s.UserById(c.Request.Query["userId"]);
            if (u == null) return J(new { message = "Unknown user." }, 400);
            if (u.MfaType == MfaType.None) return J(new { message = "MFA is not set up for this user." }, 400);
            var wait = (int)Math.Ceiling(s.Settings.MfaRequestIntervalSeconds - (DateTime.UtcNow - u.LastMfaRequest).TotalSeconds);
            if (wait > 0) return J(new { errorMessage = $"Please wait {wait} seconds before requesting a new code.", seconds = wait }, 403);
            if (u.CodeRequests >= s.Settings.MaxCodeRequests) return J(TooManyCodes, 409);
            u.CodeRequests++;
            u.LastMfaRequest = DateTime.UtcNow;
            s.Issue(u, "login", u.MfaType);
            return Results.Ok();
        });

        app.MapGet("/api/auth/mfa/IsTgAuthenticator", (HttpContext c) =>
            s.UserByName(c.Request.Query["email"]) is User u ? J(u.MfaType == MfaType.Authenticator) : J("Unknown user.", 400));

        app.MapGet("/api/Account/GetInitialUserData", (HttpContext c) => s.Me(c) is User u ? J(UserInfo(s, c, u)) : Results.Unauthorized());

        app.MapPost("/api/Account/UpdateUserEula", (HttpContext c) =>
        {
            if (s.Me(c) is not User u) return Results.Unauthorized();
            u.EulaAccepted = bool.TryParse(c.Request.Query["eula"], out var eula) && eula;
            return J(u.EulaAccepted);
        });

        app.MapGet("/api/auth/TrustedDeviceId", (HttpContext c) =>
        {
            if (s.Me(c) is not User u) return Results.Unauthorized();
            var d = s.DomainOf(u);
            if (d?.CanHaveTrustedDevice != true) return J("Trusted devices are not allowed for this domain.", 400);
            return J(new { u.TrustedDeviceId, TrustedDeviceExpiringDays = d.TrustedDeviceExpirationDays });
        });

        app.MapPost("/api/auth/TrustedDeviceId", async (HttpContext c) =>
        {
            if (s.Me(c) is not User u) return Results.Unauthorized();
            var id = Store.Prop(await Body(c), "id");
            if (string.IsNullOrWhiteSpace(id)) return J("The device id is missing.", 400);
            if (s.DomainOf(u)?.CanHaveTrustedDevice != true) return J("Trusted devices are not allowed for this domain.", 400);
            u.TrustedDeviceId = id;
            return J(true);
        });

        app.MapGet("/api/Countries", () => J(s.Data.Countries.ToDictionary(x => x.Code, x => x)));

        // ---- MFA setup ----
        app.MapGet("/api/auth/mfa/RequestVerificationCodeByEmail", (HttpContext c) =>
        {
            var u = s.UserById(c.Request.Query["userId"]);
            string email = c.Request.Query["emailAddress"];
            if (u == null) return J("Unknown user.", 400);
            if (email == null || !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return J("The email address is not valid.", 400);
            if (u.CodeRequests++ >= s.Settings.MaxCodeRequests) return J(TooManyCodes, 409);
            return J(new { EmailMask = Store.Mask(email), PinHash = s.Issue(u, "setup", MfaType.Email, email).Hash });
        });

        app.MapGet("/api/auth/mfa/RequestVerificationCodeByTextMessage", (HttpContext c) =>
        {
            var q = c.Request.Query;
            var u = s.UserById(q["userId"]);
            string phone = q["toPhone"];
            if (u == null) return J("Unknown user.", 400);
            if (phone == null || !Regex.IsMatch(phone, @"^\d{5,11}$") || !int.TryParse(q["code"], out var dial)) return J("The phone number is not valid.", 400);
            if (u.CodeRequests++ >= s.Settings.MaxCodeRequests) return J(TooManyCodes, 409);
            var purpose = string.Equals(q["isMfaSetup"], "true", StringComparison.OrdinalIgnoreCase) ? "setup" : "phone";
            return J(new { PhoneMask = Store.PhoneMask(phone), PinHash = s.Issue(u, purpose, MfaType.Sms, phone, dial).Hash });
        });

        app.MapPost("/api/auth/mfa/VerifySms", async (HttpContext c) =>
        {
            var body = await Body(c);
            var u = s.UserByName(Store.Prop(body, "Username"));
            var phone = Store.Prop(body, "Phone");
            var dial = int.TryParse(Store.Prop(body, "PhoneCountryCode"), out var d) ? d : 0;
            var pin = u == null ? null : s.Pins.FirstOrDefault(p => p.UserId == u.Id && p.Hash == Store.Prop(body, "MfaHash") && p.Target == phone && p.DialCode == dial);
            if (pin == null || s.Take(u.Id, pin.Purpose, Store.Prop(body, "MfaPin"), pin.Hash, consume: pin.Purpose == "phone") == null) return J(false, 400);
            u.Phone = phone;
            u.DialCode = dial;
            return J(true);
        });

        app.MapPost("/api/auth/mfa/SetMfa", async (HttpContext c) =>
        {
            var body = await Body(c);
            var typeText = Store.Prop(body, "MfaType");
            var type = int.TryParse(typeText, out var t) ? (MfaType)t : Enum.TryParse<MfaType>(typeText, true, out var e) ? e : MfaType.None;
            var hash = Store.Prop(body, "PinHash");
            User u;
            if (type == MfaType.Authenticator)
            {
                // The authenticator is paired with the mfaToken that GetInitialUserData handed out.
                u = s.Data.Users.FirstOrDefault(x => s.MfaToken(x) == hash);
            }
            else
            {
                var pin = s.Pins.FirstOrDefault(p => p.Hash == hash && p.Purpose == "setup" && p.Channel == type.ToString());
                u = pin != null && s.Take(pin.UserId, "setup", Store.Prop(body, "Code"), hash) != null ? s.UserById(pin.UserId) : null;
                if (u != null && type == MfaType.Sms) { u.Phone = pin.Target; u.DialCode = pin.DialCode; }
                if (u != null && type == MfaType.Email) u.Email = pin.Target;
            }

            if (u == null || type == MfaType.None) return J(false, 400);
            u.MfaType = type;
            s.Hub.Push(u.Id, "onMfaSetup", type.ToString());
            return J(true);
        });

        // ---- MFA reset ----
        app.MapPost("/api/auth/mfa/VerifyPhoneNumber", async (HttpContext c) =>
        {
            var digits = (await c.Request.ReadFormAsync())["phoneNumberLastDigits"].ToString();
            var u = s.PendingOrMe(c);
            if (u == null) return J("Validate the sign-in first.", 400);
            if (u.MfaResetAttempts >= max) return J(TooManyAttempts, 405);
            if (string.IsNullOrEmpty(u.Phone) || digits.Length < 4 || !u.Phone.EndsWith(digits))
            {
                return ++u.MfaResetAttempts >= max ? J(TooManyAttempts, 405) : J("The phone number does not match.", 400);
            }

            if (u.CodeRequests++ >= s.Settings.MaxCodeRequests) return J(TooManyCodes, 409);
            return J(s.Issue(u, "mfareset", MfaType.Sms).Hash);
        });

        app.MapPost("/api/auth/mfa/ResetWithPin", async (HttpContext c) =>
        {
            var body = await Body(c);
            var u = s.UserByName(Store.Prop(body, "userName"));
            if (u == null) return J("Unknown user.", 400);
            if (u.MfaResetAttempts >= max) return J(TooManyAttempts, 405);
            if (s.Take(u.Id, "mfareset", Store.Prop(body, "mfaPin"), Store.Prop(body, "MfaHash")) == null)
            {
                return ++u.MfaResetAttempts >= max ? J(TooManyAttempts, 405) : J("The code is not valid.", 400);
            }

            u.MfaType = MfaType.None;
            u.MfaResetAttempts = 0;
            return J(true);
        });

        // ---- password reset and change ----
        app.MapGet("/api/adPasswordReset/ForgotPassword", (HttpContext c) =>
        {
            var u = s.UserById(c.Request.Query["userId"]);
            var d = s.DomainOf(u);
            if (u == null) return J("Unknown user.", 400);
            if (d?.PasswordReset != true) return J("Password reset is not available for this domain.", 400);
            if (u.ResetAttempts >= max) return J(TooManyAttempts, 403);
            if (!d.AdReachable) return J("Unable to reach the domain's sentry.", 406);
            var byMfa = u.MfaType == MfaType.Authenticator;
            if (byMfa)
            {
                // The authenticator app shows the code to type into the reset form.
                s.Issue(u, "reset", MfaType.Authenticator);
            }

            return J(new { IsResetByMfaAvailable = byMfa, EmailMask = Store.Mask(u.Email), PhoneMask = Store.PhoneMask(u.Phone) });
        });

        app.MapPost("/api/adPasswordReset/VerifyMfaCode", async (HttpContext c) =>
        {
            var f = await c.Request.ReadFormAsync();
            return Verify(s, s.UserById(f["userId"]), u => s.Take(u.Id, "reset", f["mfaCode"]) != null, "The code is not valid.", 400) ?? J(true);
        });

        app.MapPost("/api/AdPasswordReset/VerifyLastFourDigits", async (HttpContext c) =>
        {
            var f = await c.Request.ReadFormAsync();
            var u = s.UserById(f["userId"]);
            string digits = f["lastFour"];
            var result = Verify(s, u, x => !string.IsNullOrEmpty(x.Phone) && digits?.Length == 4 && x.Phone.EndsWith(digits), "The digits do not match the phone number.", 406);
            if (result != null) return result;
            if (u.CodeRequests++ >= s.Settings.MaxCodeRequests) return J(TooManyCodes, 409);
            u.ResetVerified = false;
            return J(s.Issue(u, "reset", MfaType.Sms).Hash);
        });

        app.MapPost("/api/AdPasswordReset/VerifySmsCode", async (HttpContext c) =>
        {
            var f = await c.Request.ReadFormAsync();
            return Verify(s, s.UserById(f["userId"]), u => s.Take(u.Id, "reset", f["smsCode"], f["smsHash"]) != null, "The code is not valid.", 400) ?? J(true);
        });

        app.MapPost("/api/AdPasswordReset/SendResetEmail", async (HttpContext c) =>
        {
            // The form has one field with an empty name: "=userId".
            var raw = await new StreamReader(c.Request.Body).ReadToEndAsync();
            var u = s.UserById(Uri.UnescapeDataString(raw.Split('=').Last().Replace('+', ' ')));
            if (u == null || string.IsNullOrEmpty(u.Email)) return J("Unknown user.", 400);
            if (u.CodeRequests++ >= s.Settings.MaxCodeRequests) return J(TooManyCodes, 403);
            s.Issue(u, "email", MfaType.Email);
            return J(true);
        });

        app.MapPost("/api/AdPasswordReset/ResetPassword", async (HttpContext c) =>
        {
            var f = await c.Request.ReadFormAsync();
            var u = s.UserById(f["userId"]);
            string password = f["password"];
            if (u == null) return J("Unknown user.", 400);
            if (u.ResetAttempts >= max) return J(TooManyAttempts, 403);
            if (!u.ResetVerified) return J("Verify the reset with a code first.", 400);
            if (s.DomainOf(u)?.AdReachable == false) return J("Unable to reach the domain's sentry.", 406);
            if (!StrongEnough(password)) return J("The password does not meet the requirements.", 400);
            u.Password = password;
            u.PasswordExpired = u.ResetVerified = false;
            u.FailedLogins = u.ResetAttempts = 0;
            return J("Your password has been reset.");
        });

        app.MapPost("/api/AdPasswordReset/ChangePassword", async (HttpContext c) =>
        {
            var f = await c.Request.ReadFormAsync();
            var u = s.UserById(f["userId"]);
            if (u == null) return J("Unknown user.", 400);
            if (u.Password != f["oldPassword"]) return J("The old password is incorrect.", 400);
            if (s.DomainOf(u)?.AdReachable == false) return J("Unable to reach the domain's sentry.", 406);
            if (!StrongEnough(f["newPassword"]) || f["newPassword"] == f["oldPassword"]) return J("The new password does not meet the requirements.", 400);
            u.Password = f["newPassword"];
            u.PasswordExpired = false;
            return J(true);
        });

        app.MapPost("/api/auth/mfa/SkipSetupPhoneForPasswordReset", (HttpContext c) =>
        {
            if (s.Me(c) is not User u) return Results.Unauthorized();
            u.SkipPhoneSetup = true;
            return J(true);
        });
    }

    private static object Login(bool ok, string error, int errorType = 0, bool exceeded = false) =>
        new { CanLogin = ok, WrongInputsCountExceeded = exceeded, Errors = error, LoginErrorType = errorType };

    private static IResult Failed(Store s, User u, string error, int errorType)
    {
        var exceeded = ++u.FailedLogins >= s.Settings.MaxAttempts;
        return J(Login(false, exceeded ? TooManyAttempts : error, errorType, exceeded));
    }

    /// <summary>The checks every password sign-in goes through; second is the MFA or device check (null = passed).</summary>
    private static IResult Authenticate(Store s, HttpContext c, User u, string password, Func<IResult> second)
    {
        if (u == null) return J("Unknown user.", 400);
        if (u.Blocked) return J("The account is blocked.", 403);
        if (u.FailedLogins >= s.Settings.MaxAttempts) return J(Login(false, TooManyAttempts, 0, true));
        var d = s.DomainOf(u);
        if (d?.Origin == 2) return J(Login(false, "This account signs in with Azure AD."));
        if (d?.AdReachable == false) return J(Login(false, "Unable to connect to Active Directory. Please try again later."));
        if (u.Password != password) return Failed(s, u, "Entered password is incorrect.", 1);
        if (u.PasswordExpired) return Results.Text("Your password has expired. Please change it.", "text/plain", statusCode: 409);
        var refused = second();
        if (refused != null) return refused;
        s.SignIn(c, u);
        return J(Login(true, null));
    }

    /// <summary>A password reset verification step with its attempt count (403 once used up); null when it passed.</summary>
    private static IResult Verify(Store s, User u, Func<User, bool> check, string mismatch, int mismatchStatus)
    {
        if (u == null) return J("Unknown user.", 400);
        if (u.ResetAttempts >= s.Settings.MaxAttempts) return J(TooManyAttempts, 403);
        if (!check(u))
        {
            return ++u.ResetAttempts >= s.Settings.MaxAttempts ? J(TooManyAttempts, 403) : J(mismatch, mismatchStatus);
        }

        u.ResetVerified = true;
        return null;
    }

    private static bool StrongEnough(string password) => password?.Length >= 8 && password.Any(char.IsDigit) && password.Any(char.IsLetter);

    private static bool SameDevice(string a, string b) =>
        Guid.TryParse(a, out var x) && Guid.TryParse(b, out var y) ? x == y : string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>An (unsigned is fine) JWT whose upn, preferred_username, unique_name or email claim is the user.</summary>
    private static bool TokenNames(string token, User u)
    {
        var parts = token.Split('.');
        if (parts.Length != 3) return false;
        try
        {
            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            var claims = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload.PadRight((payload.Length + 3) / 4 * 4, '='))));
            return new[] { "upn", "preferred_username", "unique_name", "email" }.Select(n => Store.Prop(claims, n))
                .Any(n => string.Equals(n, u.Username, StringComparison.OrdinalIgnoreCase) || string.Equals(n, u.Email, StringComparison.OrdinalIgnoreCase));
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static object UserInfo(Store s, HttpContext c, User u)
    {
        var d = s.DomainOf(u);
        var token = s.MfaToken(u);
        return new
        {
            id = u.Id, roles = u.Roles, ip = c.Connection.RemoteIpAddress?.ToString(), dnsDomainName = d?.DnsName,
            domainActivationCode = d?.ActivationCode, domainId = d?.Id, domainStatus = d?.Status ?? 0, isOnpremise = d?.IsOnPremise ?? false,
            displayName = u.DisplayName, email = u.Email, phoneMfa = u.Phone, sentries = d?.Sentries ?? new List<Sentry>(),
            phoneCountryCode = string.IsNullOrEmpty(u.Phone) ? (int?)null : u.DialCode, isPhoneMfaActive = u.MfaType == MfaType.Sms,
            isMfaActive = u.MfaType != MfaType.None, mustSetupMfa = d?.MfaRequired == true && u.MfaType == MfaType.None,
            mfaToken = token, mfaTokenManual = token.Substring(0, 16), emailHasToBeValidated = false,
            ShouldSetupPhoneForPasswordReset = d?.PasswordReset == true && string.IsNullOrEmpty(u.Phone) && !u.SkipPhoneSetup,
            spApplicationWasSubmitted = u.SpApproved, spApplicationWasApproved = u.SpApproved, spApplicationIsPending = false,
            isEulaAccepted = u.EulaAccepted, userIdHash = Convert.ToHexString(SHA256.HashData(u.Id.ToByteArray())).ToLowerInvariant(),
            personalMachineLimit = u.PersonalMachineLimit, canHaveCustomerElements = u.CustomerElements, domainOrigin = d?.Origin ?? 0,
            UserEmail = u.Email,
        };
    }
}

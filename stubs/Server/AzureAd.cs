// Stand-in for Azure AD, a sign-in service that is not rebuilt: the authorize and token endpoints
// that MSAL calls under {BaseUrl}stub-tenant/ (the client's AzureAd:Authority setting points there).
// The user the login_hint names signs in at once when his data.json domain has the Azure AD origin
// flag; the tokens are unsigned JWTs, which the AzureAdAuthenticate endpoint accepts.
using System.Text;
using System.Text.Json;

namespace Stubs.Server;

public static class AzureAd
{
    private const string Tenant = "stub-tenant";

    public static void Map(WebApplication app, Store s)
    {
        app.MapGet($"/{Tenant}/oauth2/v2.0/authorize", async (HttpContext c) =>
        {
            var q = c.Request.Query;
            if (!Uri.TryCreate(q["redirect_uri"], UriKind.Absolute, out var redirect) || !redirect.IsLoopback)
            {
                return Results.BadRequest("The redirect_uri is not a loopback address.");
            }

            // MSAL asks for response_mode=form_post: the answer goes back to its loopback listener as a form.
            var u = s.UserByName(q["login_hint"]);
            var answer = new Dictionary<string, string> { ["state"] = q["state"] };
            if (u == null || (s.DomainOf(u)?.Origin & 2) == 0)
            {
                answer["error"] = "access_denied";
                answer["error_description"] = "The user is not a member of an Azure AD domain.";
            }
            else
            {
                answer["code"] = Store.Seal("code " + u.Id, s.SecretKey);
            }

            using var http = new HttpClient();
            await http.PostAsync(redirect, new FormUrlEncodedContent(answer));
            return Results.Text("The sign-in is complete; this page can be closed.");
        });

        app.MapPost($"/{Tenant}/oauth2/v2.0/token", async (HttpContext c) =>
        {
            var f = await c.Request.ReadFormAsync();
            var (kind, grant) = f["grant_type"] == "refresh_token" ? ("refresh", f["refresh_token"]) : ("code", f["code"]);
            User u = null;
            try
            {
                var parts = Store.Unseal(grant, s.SecretKey).Split(' ');
                u = parts[0] == kind ? s.UserById(parts[1]) : null;
            }
            catch (Exception)
            {
            }

            if (u == null)
            {
                return AuthApi.J(new { error = "invalid_grant", error_description = "The grant is not valid." }, 400);
            }

            var tenant = s.DomainOf(u).Id.ToString();
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var claims = new Dictionary<string, object>
            {
                ["iss"] = $"{c.Request.Scheme}://{c.Request.Host}/{tenant}/v2.0", ["iat"] = now, ["nbf"] = now, ["exp"] = now + 3600,
                ["preferred_username"] = u.Username, ["name"] = u.DisplayName, ["oid"] = u.Id, ["sub"] = u.Id, ["tid"] = tenant,
            };
            return AuthApi.J(new Dictionary<string, object>
            {
                ["token_type"] = "Bearer", ["expires_in"] = 3600, ["scope"] = f["scope"].ToString(),
                ["access_token"] = Jwt(claims, "aud", "https://graph.microsoft.com"),
                ["id_token"] = Jwt(claims, "aud", f["client_id"].ToString()),
                ["refresh_token"] = Store.Seal("refresh " + u.Id, s.SecretKey),
                ["client_info"] = Base64Url(JsonSerializer.Serialize(new { uid = u.Id, utid = tenant })),
            });
        });
    }

    private static string Jwt(Dictionary<string, object> claims, string name, string value) =>
        Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(JsonSerializer.Serialize(new Dictionary<string, object>(claims) { [name] = value })) + ".";

    private static string Base64Url(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}

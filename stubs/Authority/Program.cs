// Stand-in for the sign-in authority (an OpenID Connect identity server) that the console's
// AuthorityUrl names and that can't be had here. It serves, on this machine only: discovery, the
// signing keys (JWKS), authorize (the configured user is signed in at once, no login page; PKCE is
// checked), token (authorization_code and client_credentials), userinfo and end-session. Tokens are
// RS256 JWTs signed with a key made at start, so tokens from an earlier run are refused. Clients and
// the user come from the "Authority" section of appsettings.json. Not a real identity server: no
// consent, no refresh tokens, no persisted grants.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;

var builder = WebApplication.CreateBuilder(args);
var settings = builder.Configuration.GetSection("Authority").Get<AuthoritySettings>() ?? new AuthoritySettings();
var app = builder.Build();

var rsa = RSA.Create(2048);
var keyId = Convert.ToHexString(SHA256.HashData(rsa.ExportRSAPublicKey()))[..16];
var codes = new ConcurrentDictionary<string, CodeGrant>();

string Issuer(HttpRequest request) => $"{request.Scheme}://{request.Host}";
Client? FindClient(string? id) => settings.Clients.FirstOrDefault(c => c.ClientId == id);
IResult Error(string error, string? description = null) =>
    Results.Json(new { error, error_description = description }, statusCode: 400);

app.MapGet("/.well-known/openid-configuration", (HttpRequest request) =>
{
    var issuer = Issuer(request);
    return Results.Json(new Dictionary<string, object>
    {
        ["issuer"] = issuer,
        ["authorization_endpoint"] = issuer + "/connect/authorize",
        ["token_endpoint"] = issuer + "/connect/token",
        ["userinfo_endpoint"] = issuer + "/connect/userinfo",
        ["end_session_endpoint"] = issuer + "/connect/endsession",
        ["jwks_uri"] = issuer + "/.well-known/openid-configuration/jwks",
        ["scopes_supported"] = settings.Clients.SelectMany(c => c.Scopes).Distinct().ToArray(),
        ["claims_supported"] = new[] { "sub", "name", "email", "role" },
        ["response_types_supported"] = new[] { "code" },
        ["response_modes_supported"] = new[] { "query", "form_post" },
        ["grant_types_supported"] = new[] { "authorization_code", "client_credentials" },
        ["subject_types_supported"] = new[] { "public" },
        ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
        ["code_challenge_methods_supported"] = new[] { "plain", "S256" },
        ["token_endpoint_auth_methods_supported"] = new[] { "client_secret_basic", "client_secret_post" }
    });
});

app.MapGet("/.well-known/openid-configuration/jwks", () =>
{
    var key = rsa.ExportParameters(false);
    return Results.Json(new
    {
        keys = new[]
        {
            new { kty = "RSA", use = "sig", alg = "RS256", kid = keyId, n = Base64Url(key.Modulus!), e = Base64Url(key.Exponent!) }
        }
    });
});

app.MapGet("/connect/authorize", (HttpRequest request) =>
{
    var q = request.Query;
    var client = FindClient(q["client_id"]);
    string redirectUri = q["redirect_uri"].ToString();
    // Nothing is sent back to an address that the client has not registered.
    if (client == null || !client.RedirectUris.Contains(redirectUri))
    {
        return Error("invalid_request", "unknown client_id or redirect_uri");
    }

    var scopes = q["scope"].ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    var parameters = new Dictionary<string, string?> { ["state"] = q["state"] };
    if (q["response_type"] != "code")
    {
        parameters["error"] = "unsupported_response_type";
    }
    else if (!scopes.Contains("openid") || scopes.Any(s => !client.Scopes.Contains(s)))
    {
        parameters["error"] = "invalid_scope";
    }
    else
    {
        var code = Base64Url(RandomNumberGenerator.GetBytes(32));
        codes[code] = new CodeGrant(client.ClientId, redirectUri, scopes, q["nonce"], q["code_challenge"],
            q["code_challenge_method"].ToString() is { Length: > 0 } method ? method : "plain",
            DateTimeOffset.UtcNow.AddMinutes(5));
        parameters["code"] = code;
        parameters["scope"] = string.Join(' ', scopes);
        parameters["iss"] = Issuer(request);
    }

    if (q["response_mode"] == "form_post")
    {
        var fields = string.Concat(parameters.Where(p => p.Value != null).Select(p =>
            $"<input type=\"hidden\" name=\"{p.Key}\" value=\"{System.Net.WebUtility.HtmlEncode(p.Value)}\"/>"));
        return Results.Content($"<html><body onload=\"document.forms[0].submit()\"><form method=\"post\" action=\"{System.Net.WebUtility.HtmlEncode(redirectUri)}\">{fields}</form></body></html>", "text/html");
    }
    return Results.Redirect(QueryHelpers.AddQueryString(redirectUri, parameters.Where(p => p.Value != null)));
});

app.MapPost("/connect/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var (clientId, secret) = ClientCredentials(request, form);
    var client = FindClient(clientId);
    // A client with a secret must present it; a client without one is public and relies on PKCE.
    if (client == null || (!string.IsNullOrEmpty(client.ClientSecret) && client.ClientSecret != secret))
    {
        return Results.Json(new { error = "invalid_client" }, statusCode: 401);
    }

    var issuer = Issuer(request);
    var now = DateTimeOffset.UtcNow;
    switch (form["grant_type"].ToString())
    {
        case "authorization_code":
            if (!codes.TryRemove(form["code"].ToString(), out var grant) || grant.Expires < now
                || grant.ClientId != client.ClientId || grant.RedirectUri != form["redirect_uri"])
            {
                return Error("invalid_grant");
            }
            if (!string.IsNullOrEmpty(grant.CodeChallenge))
            {
                string verifier = form["code_verifier"].ToString();
                var expected = grant.CodeChallengeMethod == "S256"
                    ? Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)))
                    : verifier;
                if (verifier.Length == 0 || expected != grant.CodeChallenge)
                {
                    return Error("invalid_grant", "code_verifier does not match");
                }
            }

            var user = UserClaims(settings.User);
            var accessToken = AccessToken(issuer, client.ClientId, grant.Scopes, user, now);
            var idClaims = new Dictionary<string, object>(user)
            {
                ["iss"] = issuer, ["aud"] = client.ClientId, ["iat"] = now.ToUnixTimeSeconds(),
                ["nbf"] = now.ToUnixTimeSeconds(), ["exp"] = now.AddSeconds(settings.TokenLifetimeSeconds).ToUnixTimeSeconds(),
                ["auth_time"] = now.ToUnixTimeSeconds()
            };
            if (!string.IsNullOrEmpty(grant.Nonce))
            {
                idClaims["nonce"] = grant.Nonce;
            }
            return Results.Json(new
            {
                id_token = Sign(idClaims, "JWT"), access_token = accessToken, token_type = "Bearer",
                expires_in = settings.TokenLifetimeSeconds, scope = string.Join(' ', grant.Scopes)
            });

        case "client_credentials":
            var requested = form["scope"].ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var scopes = requested.Length == 0 ? client.Scopes.Where(s => s != "openid" && s != "offline_access").ToArray() : requested;
            if (scopes.Any(s => !client.Scopes.Contains(s) || s == "openid"))
            {
                return Error("invalid_scope");
            }
            return Results.Json(new
            {
                access_token = AccessToken(issuer, client.ClientId, scopes, new Dictionary<string, object>(), now),
                token_type = "Bearer", expires_in = settings.TokenLifetimeSeconds, scope = string.Join(' ', scopes)
            });

        default:
            return Error("unsupported_grant_type");
    }
});

async Task<IResult> UserInfo(HttpRequest request)
{
    string header = request.Headers.Authorization.ToString();
    string? token = header.StartsWith("Bearer ") ? header[7..] : null;
    if (token == null && request.HasFormContentType)
    {
        token = (await request.ReadFormAsync())["access_token"];
    }
    var claims = token == null ? null : Validate(token, Issuer(request));
    if (claims == null || !claims.ContainsKey("sub"))
    {
        return Results.Json(new { error = "invalid_token" }, statusCode: 401);
    }
    return Results.Json(UserClaims(settings.User));
}
app.MapGet("/connect/userinfo", UserInfo);
app.MapPost("/connect/userinfo", UserInfo);

app.MapGet("/connect/endsession", (HttpRequest request) =>
{
    string target = request.Query["post_logout_redirect_uri"].ToString();
    if (settings.Clients.Any(c => c.PostLogoutRedirectUris.Contains(target)))
    {
        return Results.Redirect(QueryHelpers.AddQueryString(target, "state", request.Query["state"].ToString()));
    }
    return Results.Content("Signed out.", "text/plain");
});

app.Run();

string AccessToken(string issuer, string clientId, IEnumerable<string> scopes, Dictionary<string, object> user, DateTimeOffset now)
{
    var claims = new Dictionary<string, object>(user)
    {
        ["iss"] = issuer, ["aud"] = settings.Audience, ["client_id"] = clientId, ["scope"] = scopes.ToArray(),
        ["iat"] = now.ToUnixTimeSeconds(), ["nbf"] = now.ToUnixTimeSeconds(),
        ["exp"] = now.AddSeconds(settings.TokenLifetimeSeconds).ToUnixTimeSeconds(),
        ["jti"] = Guid.NewGuid().ToString("N")
    };
    return Sign(claims, "at+jwt");
}

string Sign(Dictionary<string, object> claims, string type)
{
    var header = Base64Url(JsonSerializer.SerializeToUtf8Bytes(new { alg = "RS256", kid = keyId, typ = type }));
    var payload = Base64Url(JsonSerializer.SerializeToUtf8Bytes(claims));
    var signature = rsa.SignData(Encoding.ASCII.GetBytes(header + "." + payload), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    return header + "." + payload + "." + Base64Url(signature);
}

// Returns the token's claims when it carries this authority's signature and issuer and has not
// expired, else null.
Dictionary<string, JsonElement>? Validate(string token, string issuer)
{
    var parts = token.Split('.');
    if (parts.Length != 3)
    {
        return null;
    }
    try
    {
        if (!rsa.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), WebEncoders.Base64UrlDecode(parts[2]),
                HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
        {
            return null;
        }
        var claims = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(WebEncoders.Base64UrlDecode(parts[1]));
        return claims != null && claims["iss"].GetString() == issuer
            && claims["exp"].GetInt64() > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? claims : null;
    }
    catch (Exception exception) when (exception is FormatException or JsonException or KeyNotFoundException)
    {
        return null;
    }
}

static Dictionary<string, object> UserClaims(UserSettings user) => new()
{
    ["sub"] = user.Sub, ["name"] = user.Name, ["email"] = user.Email, ["role"] = user.Roles, ["idp"] = "local", ["amr"] = new[] { "pwd" }
};

static (string? Id, string? Secret) ClientCredentials(HttpRequest request, IFormCollection form)
{
    string header = request.Headers.Authorization.ToString();
    if (header.StartsWith("Basic "))
    {
        var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..])).Split(':', 2);
        return (Uri.UnescapeDataString(pair[0]), pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : null);
    }
    return (form["client_id"], form["client_secret"]);
}

static string Base64Url(byte[] bytes) => WebEncoders.Base64UrlEncode(bytes);

record CodeGrant(string ClientId, string RedirectUri, string[] Scopes, string? Nonce, string? CodeChallenge,
    string CodeChallengeMethod, DateTimeOffset Expires);

class AuthoritySettings
{
    public string Audience { get; set; } = "admin_api";
    public int TokenLifetimeSeconds { get; set; } = 3600;
    public UserSettings User { get; set; } = new();
    public List<Client> Clients { get; set; } = new();
}

class UserSettings
{
    public string Sub { get; set; } = "1";
    public string Name { get; set; } = "admin";
    public string Email { get; set; } = "admin@localhost";
    public string[] Roles { get; set; } = Array.Empty<string>();
}

class Client
{
    public string ClientId { get; set; } = "";
    public string ClientSecret { get; set; } = "";
    public List<string> RedirectUris { get; set; } = new();
    public List<string> PostLogoutRedirectUris { get; set; } = new();
    public List<string> Scopes { get; set; } = new();
}

/*
 * Registers the "oidc" OpenID Connect handler used for sign-in: authorization code flow with PKCE,
 * tokens saved into the cookie scheme, and a scope list taken from constants plus two configurable
 * scope names. JsonRoleMapperClaimAction turns the userinfo "role" entry into one claim per value.
 * After userinfo has been read, OnUserInformationReceived swaps the principal for one built from
 * the requested scopes.
 */
using System.Security.Claims;
using GalviZa.Manager.BusinessLogic;
using GalviZa.Manager.BusinessLogic.Configuration;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OAuth.Claims;
using Microsoft.AspNetCore.Http;
using System.Text.Json;
using IdentityModel.Client;

namespace GalviZa.Manager.Extensions;

public static class AuthenticationExtensions
{
    public static AuthenticationBuilder AddAdminUIOpenId(this AuthenticationBuilder builder, IAdminUIConfiguration configuration)
    {
        builder.AddOpenIdConnect("oidc", options =>
        {
            // standard oidc
            options.SignInScheme = CookieAuthenticationDefaults.AuthenticationScheme;
            // Client id and scope names fall back to fixed defaults when the configured values are
            // null or empty.
            options.Authority = configuration.AuthorityUrl;

            // specific to our implementation
            options.ClientId = !string.IsNullOrEmpty(configuration.AdminUIClientId)
                ? configuration.AdminUIClientId
                : "admin_ui";
            options.ResponseType = "code";
            options.GetClaimsFromUserInfoEndpoint = true;
            options.SaveTokens = true;
            options.UsePkce = true;
            options.ResponseMode = "query";
            // Metadata must come over HTTPS only when the authority itself is https (compared
            // ignoring case), so an http authority such as a local one still starts.
            options.RequireHttpsMetadata = options.Authority.StartsWith("https", StringComparison.InvariantCultureIgnoreCase);

            options.ClientSecret = configuration.AdminUIClientSecret;

            var adminUIScopeName = !string.IsNullOrEmpty(configuration.AdminUICustomScopeName)
                ? configuration.AdminUICustomScopeName
                : "admin_api";

            var adminUIProfileScopeName = !string.IsNullOrEmpty(configuration.AdminUIProfileCustomScopeName)
                ? configuration.AdminUIProfileCustomScopeName
                : "admin_ui_profile";

            // Lax lets the nonce and correlation cookies travel on the top-level GET redirect back
            // from the provider, which query response mode uses; SameAsRequest marks them Secure
            // only on HTTPS requests.
            options.NonceCookie.SameSite = SameSiteMode.Lax;
            options.NonceCookie.SecurePolicy = CookieSecurePolicy.SameAsRequest;
            options.CorrelationCookie.SameSite = SameSiteMode.Lax;
            options.CorrelationCookie.SecurePolicy = CookieSecurePolicy.SameAsRequest;

            // Clearing drops the handler's default scopes, so the requested set is exactly the
            // configured constants plus the two named scopes.
            options.Scope.Clear();
            foreach (var scope in UI.Constants.AdminUiConstants.AdminUIConfig.scopes)
            {
                options.Scope.Add(scope);
            }
            options.Scope.Add(adminUIScopeName);
            options.Scope.Add(adminUIProfileScopeName);

            
            // change roles to handle json array
            options.ClaimActions.MapAllExcept("role");
            // Every userinfo field except "role" is mapped by the default actions; "role" is
            // handled here so that an array becomes several claims.
            options.ClaimActions.Add(new JsonRoleMapperClaimAction("role", "role", "role"));
            options.Events.OnUserInformationReceived = context =>
            {
                // The replacement identity keeps the original authentication type and name and
                // role claim types, but holds one "scope" claim per requested scope, built from
                // context.Options.Scope.
                var identity = (ClaimsIdentity)context.Principal.Identity;
                var list = new List<Claim>();
                list.AddRange(context.Options.Scope.Select(scope => new Claim("scope", scope)));
      
                var claimsIdentity = new ClaimsIdentity(list, identity.AuthenticationType, identity.NameClaimType, identity.RoleClaimType);
                
                context.Principal = new ClaimsPrincipal(claimsIdentity);
                return Task.CompletedTask;
            };


        });
        return builder;
    }
}

/// <summary>
/// Claim action that reads one userinfo key and adds it to the identity under ClaimType.
/// </summary>
public class JsonRoleMapperClaimAction : ClaimAction
{
    private string JsonKey { get; }
    public JsonRoleMapperClaimAction(string claimType, string valueType, string jsonKey) : base(claimType, valueType)
    {
        JsonKey = jsonKey;
    }
    
    public override void Run(JsonElement userData, ClaimsIdentity identity, string issuer)
    {
        var element = userData.TryGetValue(JsonKey); 
            
        // An array such as ["admin","reader"] adds two claims with those values; any other kind
        // adds a single claim holding the element's text.
        if (element.ValueKind == JsonValueKind.Array)
        {
            foreach (var child in element.EnumerateArray())
            {
                identity.AddClaim(new Claim(ClaimType, child.ToString(), issuer ));
            }
        }
        else
        {
            identity.AddClaim(new Claim(ClaimType, element.ToString(), issuer ));
        }
    }
}

/*
 * Registers the "oidc" OpenID Connect handler for the admin UI with settings from configuration
 * and shared constants: code flow with PKCE, tokens saved to the authentication session, user info
 * fetched after sign-in, and a fixed scope list. It returns the same builder so registrations can
 * be chained.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GalviZa.Manager.UI.Extensions
{
    public static class AuthenticationExtensions
    {
        public static AuthenticationBuilder AddAdminUIOpenId(this AuthenticationBuilder builder, IConfiguration configuration)
        {
            builder.AddOpenIdConnect("oidc", options =>
            {
                options.Authority    = configuration.GetValue<string>("AuthorityUrl");
                // An empty or missing AdminUIClientId falls back to "admin_ui".
                options.ClientId     = !string.IsNullOrEmpty(configuration.GetValue<string>("AdminUIClientId")) ? configuration.GetValue<string>("AdminUIClientId") : "admin_ui";
                options.ResponseType = Constants.AdminUiConstants.AdminUIConfig.ResponseType;
                options.GetClaimsFromUserInfoEndpoint = true;
                options.SaveTokens                    = true;

                options.UsePkce = true;

                options.ResponseMode = "query";

                // HTTPS metadata is required only when the authority URL starts with https in any
                // letter case, so a plain http authority is accepted.
                options.RequireHttpsMetadata = options.Authority.StartsWith("https", System.StringComparison.InvariantCultureIgnoreCase);
                options.ClientSecret         = configuration[Constants.AdminUiConstants.Configuration.AdminUIClientSecretKey];

                // Lax lets these cookies travel with the top-level GET redirect that brings the
                // code back in the query string.
                options.NonceCookie.SameSite            = SameSiteMode.Lax;
                options.CorrelationCookie.SameSite      = SameSiteMode.Lax;

                options.Scope.Clear();
                foreach (var item in Constants.AdminUiConstants.AdminUIConfig.scopes)
                {
                    options.Scope.Add(item);
                }

                // Only sub and name are copied from the user info response.
                options.ClaimActions.Clear();
                options.ClaimActions.MapUniqueJsonKey("sub",  "sub");
                options.ClaimActions.MapUniqueJsonKey("name", "name");

                options.Events.OnUserInformationReceived = (context) =>
                {
                    var identity = (ClaimsIdentity) context.Principal.Identity;
                    // Keeping the authentication type keeps the new identity authenticated, and
                    // the name and role claim types keep name and role lookups working, even
                    // though it starts with no claims.
                    var newIdentity = new ClaimsIdentity(new List<Claim>(), identity.AuthenticationType, identity.NameClaimType, identity.RoleClaimType);

                    //We dont want any claims to carry over from the infos endpoint

                    context.Principal = new ClaimsPrincipal(newIdentity);
                    return Task.CompletedTask;
                };
            });

            return builder;
        }
    }
}

/*
 * Builds the fixed set of identity-server entities the admin UI needs in a single constructor
 * pass: an administrator role, API and webhook scopes, the API, identity and webhook resources,
 * the admin UI client and a starting access-policy entry. Scope names, client id and secret, the
 * UI URL and the reference-token options come from the configuration; all other values are
 * literals. Objects are created in dependency order because later ones copy the names of earlier
 * ones. The final token-type branch changes the client and API resource after both exist, so it
 * has to run last.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Duende.IdentityServer;
using IdentityModel;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using Newtonsoft.Json;

namespace GalviZa.Manager.BusinessLogic.Logic.Bootstrap
{
    public class BootstrapEntityStore
    {
        public ApiResource AdminApiResource { get; }
        public Scope AdminApiScope { get; }
        
        public Scope AdminApiReadOnlyScope { get; }

        /// <summary>
        /// Unlike the other entities, this role has a setter, so callers can replace it after
        /// construction.
        /// </summary>
        public SSORole AdminUiRole { get; set; }

        public Client AdminUiClient { get; }

        public IdentityResource AdminUiResource { get; }
        public ApiResource UiWebhookResource { get; }
        public Scope UiWebHookScope { get; }
        
        /// <summary>
        /// Private, so it is reachable from outside only through its name in the admin API
        /// resource's scope list.
        /// </summary>
        private Scope UiPublicScope { get; }

        public ConfigurationEntry PolicyConfig { get; }

        public BootstrapEntityStore(IAdminUIConfiguration adminUiConfiguration)
        {
            // Checked before anything is built, because every later step reads from the
            // configuration.
            if (adminUiConfiguration == null)
            {
                throw new ArgumentNullException(nameof(adminUiConfiguration));
            }

            AdminUiRole = new SSORole
            {
                Name = "AdminUI Administrator",
                Description = "Administrator for AdminUI",                
                NonEditable = true
            };
            UiPublicScope = new DuendeScope
            {
                Name = "admin_ui_public",
                DisplayName = "Admin UI Public",
                Description = "Access to user editable features",
                Required = false,
                ShowInDiscoveryDocument = false
            };
            // Shares its name with the API resource built below, and asks for the role and name
            // claims in tokens issued for this scope.
            AdminApiScope = new DuendeScope
            {
                Name = adminUiConfiguration.AdminUICustomScopeName,
                DisplayName = "Admin API",
                Description = "Full access to API backing the Admin UI Product",
                Required = true,
                ShowInDiscoveryDocument = false,
                UserClaims = new List<string>
                {
                    "role",                    
                    "name"
                }
            };
            // The name is derived from the custom scope name, so a custom name of "admin_api"
            // gives "admin_api_readonly".
            AdminApiReadOnlyScope = new DuendeScope()
            {
                Name = adminUiConfiguration.AdminUICustomScopeName + "_readonly",
                DisplayName = "Admin API Read Only",
                Description = "Read only access to API backing the Admin UI Product",
                Required = true,
                ShowInDiscoveryDocument = false,
                UserClaims = new List<string>
                {
                    "role",
                    "name"
                }
            };
            // The scope list holds names copied from the three scope objects, which is why those
            // must be created first. Created uses local time, while the policy version below uses
            // UTC.
            AdminApiResource = new DuendeApiResource
            {
                Name = adminUiConfiguration.AdminUICustomScopeName,
                DisplayName = "Admin API",
                Description = "API backing the Admin UI Product",
                Enabled = true,
                RequireResourceIndicator = false,
                Scopes = new List<string>
                {                      
                    AdminApiScope.Name,
                    AdminApiReadOnlyScope.Name,
                    UiPublicScope.Name
                },
                Created = DateTime.Now,
                NonEditable = true,
            };
            // Takes its name from a separate profile scope setting, and lists the claims the UI
            // needs about the signed-in user.
            AdminUiResource = new DuendeIdentityResource
            {
                Name = adminUiConfiguration.AdminUIProfileCustomScopeName,
                DisplayName = "Admin UI Profile",
                Description = "Identity data required to access AdminUI",
                Enabled = true,
                Required = true,
                ShowInDiscoveryDocument = false,
                UserClaims = new List<string>
                {
                    "openid",
                    JwtClaimTypes.Email,
                    JwtClaimTypes.Role,
                    JwtClaimTypes.Name,
                    JwtClaimTypes.GivenName
                }
            };
            UiWebHookScope = new DuendeScope()
            {
                Name = "admin_ui_webhooks",
                DisplayName = "Admin UI Webhooks",
                Description = "Access to the Webhooks for admin UI",
                Required = false,
                ShowInDiscoveryDocument = false
            };
            // Uses the same name as its single scope, which is why that scope is built just before
            // it.
            UiWebhookResource = new DuendeApiResource()
            {
                Name = "admin_ui_webhooks",
                DisplayName = "Admin UI Webhooks",
                Description = "Access to the Webhooks for admin UI",
                Enabled = true,
                RequireResourceIndicator = false,
                Scopes = new List<string>
                {
                    UiWebHookScope.Name
                }
            };

            var adminUiClient = new DuendeClient();
            adminUiClient.ClientId = adminUiConfiguration.AdminUIClientId;
            adminUiClient.ClientName = "Admin UI";
            adminUiClient.Description = "GalviZa Admin UI";
            adminUiClient.AllowedGrantTypes = GrantTypes.Code;
            // Only these three are granted, so the read-only, public and webhook scopes cannot be
            // requested by this client.
            adminUiClient.AllowedScopes = new List<string>
            {
                "openid",
                AdminApiScope.Name,
                AdminUiResource.Name
            };
            adminUiClient.AllowAccessTokensViaBrowser = false;
            adminUiClient.AllowedCorsOrigins = new List<string>();
            // UIUrl is used exactly as configured, so a trailing slash in it would appear as a
            // doubled slash before signin-oidc.
            adminUiClient.RedirectUris = new List<string> { adminUiConfiguration.UIUrl + "/signin-oidc" };
            adminUiClient.PostLogoutRedirectUris = new List<string> { adminUiConfiguration.UIUrl };
            adminUiClient.NonEditable = true;
            adminUiClient.RequireClientSecret = true;
            adminUiClient.AllowPlainTextPkce = false;
            // The property takes whole seconds, so the casts give 3600 here and 86400 on the next
            // line.
            adminUiClient.AccessTokenLifetime = (int)TimeSpan.FromHours(1).TotalSeconds; // 1 hour lifetime
            adminUiClient.AbsoluteRefreshTokenLifetime = (int)TimeSpan.FromDays(1).TotalSeconds; // 1 day lifetime
            // Paired with AllowPlainTextPkce set to false, the code flow needs a hashed PKCE
            // challenge, on top of the client secret.
            adminUiClient.RequirePkce = true;
            adminUiClient.AllowOfflineAccess = true;
            adminUiClient.ClientSecrets = new[]
            {
                new Secret
                {
                    // Only a hash of the configured plaintext secret is stored, made with the same
                    // shared-secret type the entry declares.
                    Value = DomainMappers.HashSecret(adminUiConfiguration.AdminUIClientSecret, IdentityServerConstants.SecretTypes.SharedSecret),
                    Type = IdentityServerConstants.SecretTypes.SharedSecret
                }
            };

            AdminUiClient = adminUiClient;

            // The policy starts with no claims and is stored as a JSON string; its Version is the
            // current UTC time, formatted with the invariant culture so the text does not depend
            // on the server locale.
            PolicyConfig = new ConfigurationEntry
            {
                Key = "policy",
                Value = JsonConvert.SerializeObject(new AccessPolicyDefinition
                {
                    PolicyClaims = new List<PolicyClaim>(),
                    Version = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture)
                })
            };

            // With reference tokens, the API resource gets its own hashed secret so the API can
            // authenticate when it asks the server to look the token up. With JWTs, that secret
            // list is emptied instead.
            if (adminUiConfiguration.ReferenceTokenOptions.UseReferenceTokens)
            {
                AdminUiClient.AccessTokenType = AccessTokenType.Reference;
                AdminApiResource.ApiSecrets.Add(
                    new Secret
                    {
                        Type =IdentityServerConstants.SecretTypes.SharedSecret,
                        Value = DomainMappers.HashSecret(adminUiConfiguration.ReferenceTokenOptions.Secret, IdentityServerConstants.SecretTypes.SharedSecret)
                    });
            }
            else
            {
                AdminUiClient.AccessTokenType = AccessTokenType.Jwt;
                AdminApiResource.ApiSecrets.Clear();
            }
        }
    }
}

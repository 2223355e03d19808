/*
 * Seeds the settings the admin UI needs into two stores: the IdentityServer configuration context
 * and the user/role identity context. The constructor builds in-memory templates for the admin
 * role, scopes, API and identity resources, the webhook resource, the admin UI client and a
 * default policy entry. Initialize compares each template with what the database already holds and
 * adds or repairs only what is missing. It first back-fills the extended rows that sit beside
 * clients and resources, then the resources and client, then the role, a first user and the policy
 * entry. Changes are added to or modified on the tracked contexts, and nothing in this class saves
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Duende.IdentityServer;
using Duende.IdentityServer.EntityFramework.Mappers;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using IdentityModel;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace GalviZa.Manager.BusinessLogic.Logic.Bootstrap
{
    public class AdminUiBootstrap : IAdminUiBootstrap
    {
        /// <summary>
        /// Used only once, to hash the password of the first user created by Initialize.
        /// </summary>
        private readonly IPasswordHasher<GalviZaUser> passwordHasher;
        private readonly IAdminUIConfiguration adminUIConfiguration;
        private readonly AllConfigurationDbContext allConfigurationDbContext;
        private readonly GalviZaDbContext identityContext;
        private readonly ILookupNormalizer normalizer;
        private readonly ApiResource adminApiResource;
        private readonly Scope adminApiScope;
        private readonly Scope adminApiReadOnlyScope;
        /// <summary>
        /// Not readonly because Initialize swaps in the stored role when one with the same
        /// normalized name exists, so the seeded user is linked to the role ID that is already in
        /// the database.
        /// </summary>
        private GalviZaRole adminUiRole;
        private readonly Client adminUiClient;
        private readonly IdentityResource adminUiResource;
        private readonly ApiResource uiWebhookResource;
        private readonly Scope uiWebHookScope;
        private readonly Scope uiPublicScope;
        private readonly Entities.IdentityServer.ConfigurationEntry policyConfig;

        /// <summary>
        /// All five dependencies are required and throw ArgumentNullException when null; every
        /// template is built here, so configuration values such as UIUrl and the client secret are
        /// read once per instance.
        /// </summary>
        public AdminUiBootstrap(AllConfigurationDbContext allConfigurationDbContext, GalviZaDbContext identityContext, ILookupNormalizer normalizer, IPasswordHasher<GalviZaUser> passwordHasher, IAdminUIConfiguration adminUIConfiguration)
        {
            this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
            this.identityContext = identityContext ?? throw new ArgumentNullException(nameof(identityContext));
            this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
            this.passwordHasher = passwordHasher ?? throw new ArgumentNullException(nameof(passwordHasher));
            this.adminUIConfiguration = adminUIConfiguration ?? throw new ArgumentNullException(nameof(adminUIConfiguration));

            adminUiRole = new GalviZaRole
            {
                Name = "AdminUI Administrator",
                Description = "Administrator for AdminUI",
                Reserved = true
            };

            // Listed on the admin API resource but not in the client's allowed scopes, and
            // Initialize never adds it as a scope row of its own.
            uiPublicScope = new Scope
            {
                Name = "admin_ui_public",
                DisplayName = "Admin UI Public",
                Description = "Access to user editable features",
                Required = false,
                ShowInDiscoveryDocument = false
            };
            adminApiScope = new Scope
            {
                Name = "admin_api",
                DisplayName = "Admin API",
                Description = "Full access to API backing the Admin UI Product",
                Required = true,
                ShowInDiscoveryDocument = false,
                UserClaims = new List<string> { JwtClaimTypes.Role, JwtClaimTypes.Name }
            };

            adminApiReadOnlyScope = new Scope
            {
                Name = "admin_api_readonly",
                DisplayName = "Admin API Read Only",
                Description = "Read only access to API backing the Admin UI Product",
                Required = true,
                ShowInDiscoveryDocument = false,
                UserClaims = new List<string> { JwtClaimTypes.Role, JwtClaimTypes.Name }
            };

            // Groups the full, read-only and public scopes under one resource whose name matches
            // the full scope's name; Initialize uses that scope name to detect whether the
            // resource already exists.
            adminApiResource = new ApiResource
            {
                Name = "admin_api",
                DisplayName = "Admin API",
                Description = "API backing the Admin UI Product",
                Enabled = true,
                RequireResourceIndicator = false,
                Scopes = new List<string> { adminApiScope.Name, adminApiReadOnlyScope.Name, uiPublicScope.Name },
                Created = DateTime.Now,
                NonEditable = true
            };

            adminUiResource = new IdentityResource
            {
                Name = "admin_ui_profile",
                DisplayName = "Admin UI Profile",
                Description = "Identity data required to access AdminUI",
                Enabled = true,
                Required = true,
                ShowInDiscoveryDocument = false,
                UserClaims = new List<string>
                {
                    IdentityServerConstants.StandardScopes.OpenId,
                    JwtClaimTypes.Email,
                    JwtClaimTypes.Role,
                    JwtClaimTypes.Name,
                    JwtClaimTypes.GivenName,
                }
            };

            uiWebHookScope = new Scope
            {
                Name = "admin_ui_webhooks",
                DisplayName = "Admin UI Webhooks",
                Description = "Access to the Webhooks for admin UI",
                Required = false,
                ShowInDiscoveryDocument = false
            };
            // Separate resource for webhooks; Initialize adds it only when no stored API resource
            // lists the webhook scope.
            uiWebhookResource = new ApiResource
            {
                Name = "admin_ui_webhooks",
                DisplayName = "Admin UI Webhooks",
                Description = "Access to the Webhooks for admin UI",
                Enabled = true,
                RequireResourceIndicator = false,
                Scopes = new List<string> { uiWebHookScope.Name }
            };

            // Authorization-code client with PKCE, a client secret and offline access. These four
            // settings are exactly what IsOutdatedClientConfiguration checks, so a stored client
            // that lacks any of them is replaced by this template. With UIUrl set to X, the
            // redirect URI is "X/signin-oidc" and the post-logout URI is X itself.
            adminUiClient = new Client
            {
                ClientId = "admin_ui",
                ClientName = "Admin UI",
                Description = "GalviZa Admin UI",
                AllowedGrantTypes = global::Duende.IdentityServer.Models.GrantTypes.Code,
                AllowedScopes = new List<string>
                {
                    global::Duende.IdentityServer.IdentityServerConstants.StandardScopes.OpenId,
                    adminApiScope.Name,
                    adminUiResource.Name
                },
                AllowAccessTokensViaBrowser = false,
                AllowedCorsOrigins = new List<string>(),
                RedirectUris = new List<string> { $"{this.adminUIConfiguration.UIUrl}/signin-oidc" },
                PostLogoutRedirectUris = new List<string> { this.adminUIConfiguration.UIUrl },
                Reserved = true,
                NonEditable = true,
                RequireClientSecret = true,
                AllowPlainTextPkce = false,
                AccessTokenLifetime = (int)TimeSpan.FromHours(1).TotalSeconds,
                AbsoluteRefreshTokenLifetime = (int)TimeSpan.FromDays(1).TotalSeconds,
                RequirePkce = true,
                AllowOfflineAccess = true,
                ClientSecrets = new[] { new Secret { Value = this.adminUIConfiguration.AdminUIClientSecret, Type = IdentityServerConstants.SecretTypes.SharedSecret } }
            };

            // Default access policy with no claims; its version is the construction time in UTC,
            // turned into text with the current culture's format.
            policyConfig = new Entities.IdentityServer.ConfigurationEntry
            {
                Key = "policy",
                Value = JsonConvert.SerializeObject(new Entities.Configuration.AccessPolicyDefinition
                {
                    PolicyClaims = new List<Entities.Configuration.PolicyClaim>() { },
                    Version = DateTime.UtcNow.ToString()
                })
            };

            // With reference tokens on, the template client issues reference tokens and the API
            // resource gets the configured secret; these values only matter where the template
            // itself is stored.
            if (adminUIConfiguration.ReferenceTokenOptions.UseReferenceTokens)
            {
                adminUiClient.AccessTokenType = global::Duende.IdentityServer.Models.AccessTokenType.Reference;
                adminApiResource.ApiSecrets.Add(new Secret { Type = IdentityServerConstants.SecretTypes.SharedSecret, Value = adminUIConfiguration.ReferenceTokenOptions.Secret });
            }

            // Initialize looks the role up by this normalized name, so it has to be set before any
            // lookup.
            adminUiRole.NormalizedName = normalizer.NormalizeName(adminUiRole.Name);
        }

        /// <summary>
        /// Adds only what is missing, so calling it again on a seeded database adds nothing new
        /// except possible repairs to the client, scope claims and API resource secrets.
        /// </summary>
        public void Initialize()
        {
            // Row counts decide whether a rebuild runs. With 5 clients and 3 extended clients,
            // BuildExtendedClients adds the 2 missing ones by ClientId. With equal counts but
            // differing IDs, nothing is rebuilt.
            if (allConfigurationDbContext.ExtendedClients.Count() < allConfigurationDbContext.Clients.Count())
            {
                BuildExtendedClients();
            }

            if (allConfigurationDbContext.ExtendedApiResources.Count() < allConfigurationDbContext.ApiResources.Count())
            {
                BuildExtendedResources();
            }

            if (allConfigurationDbContext.ExtendedIdentityResources.Count() < allConfigurationDbContext.IdentityResources.Count())
            {
                BuildExtendedIdentityResources();
            }

            // API resource & Login User/Role
            if (allConfigurationDbContext.ApiResources.Any(apiResource => apiResource.Scopes.Any(resourceScope => resourceScope.Scope == adminApiScope.Name)))
            {
                // Despite its name, this holds the stored admin API scope entity with its claims
                // loaded, or null when no scope row has that name.
                var userClaims = allConfigurationDbContext.ApiScopes.Include(apiScope => apiScope.UserClaims).FirstOrDefault(apiScope => apiScope.Name == adminApiScope.Name);
                if (userClaims != null)
                {
                    // Repairs an existing scope so that tokens carry the role and name claims.
                    // Each claim type is added only when absent, so repeated runs add no
                    // duplicates.
                    if (userClaims.UserClaims.All(uc => uc.Type != JwtClaimTypes.Role))
                    {
                        userClaims.UserClaims.Add(new global::Duende.IdentityServer.EntityFramework.Entities.ApiScopeClaim
                        {
                            Type = JwtClaimTypes.Role
                        });
                    }
                }

                if (userClaims != null)
                {
                    if (userClaims.UserClaims.All(uc => uc.Type != JwtClaimTypes.Name))
                    {
                        userClaims.UserClaims.Add(new global::Duende.IdentityServer.EntityFramework.Entities.ApiScopeClaim
                        {
                            Type = JwtClaimTypes.Name
                        });
                    }
                }
            }

            // Runs only when no API resource lists the admin scope. The resource row and its
            // extended row are then always added, even if a resource with the same name but other
            // scopes already exists.
            if (allConfigurationDbContext.ApiResources.Any(apiResource => apiResource.Scopes.Any(resourceScope => resourceScope.Scope == adminApiScope.Name)) == false)
            {
                // The read-only scope is created only together with the full scope and resource.
                // Each scope row is added only if no scope with its name exists yet.
                if (allConfigurationDbContext.ApiScopes.Any(x => x.Name == adminApiScope.Name) == false)
                {
                    allConfigurationDbContext.ApiScopes.Add(adminApiScope.ToDomain());
                }
                if (allConfigurationDbContext.ApiScopes.Any(x => x.Name == adminApiReadOnlyScope.Name) == false)
                {
                    allConfigurationDbContext.ApiScopes.Add(adminApiReadOnlyScope.ToDomain());
                }
                allConfigurationDbContext.ApiResources.Add(adminApiResource.ToDomain());
                allConfigurationDbContext.ExtendedApiResources.Add(adminApiResource.ToExtendedApiResource(normalizer));
            }


            // IdentityResource 
            if (allConfigurationDbContext.IdentityResources.Any(x => x.Name == adminUiResource.Name) == false)
            {
                // The identity resource is matched by name only; an existing row with that name is
                // left as it is.
                allConfigurationDbContext.IdentityResources.Add(adminUiResource.ToEntity());
                allConfigurationDbContext.ExtendedIdentityResources.Add(adminUiResource.ToExtendedIdentityResource(normalizer));
            }

            // Webhook API resources
            if (allConfigurationDbContext.ApiResources.Any(x => x.Scopes.Any(y => y.Scope == uiWebHookScope.Name)) == false)
            {
                // The webhook scope row is added only when no scope with its name exists, but the
                // webhook resource and its extended row are added whenever no resource lists that
                // scope.
                if (allConfigurationDbContext.ApiScopes.Any(x => x.Name == uiWebHookScope.Name) == false)
                {
                    allConfigurationDbContext.ApiScopes.Add(uiWebHookScope.ToDomain());
                }
                allConfigurationDbContext.ApiResources.Add(uiWebhookResource.ToDomain());
                allConfigurationDbContext.ExtendedApiResources.Add(uiWebhookResource.ToExtendedApiResource(normalizer));
            }

            // Runs after the resource steps above, and before the role and user steps, which do
            // not depend on it.
            BootstrapAdminUIClient();

            var role = identityContext.Roles.FirstOrDefault(x => x.NormalizedName == adminUiRole.NormalizedName);
            if (role == null)
            {
                identityContext.Roles.Add(adminUiRole);
            }
            else
            {
                adminUiRole = role;
            }

            // A user is created only when the identity store has no users at all. It is confirmed,
            // gets fresh GUIDs for its ID and security stamp, and is linked to the role resolved
            // just above.
            if (identityContext.Users.FirstOrDefault() == null)
            {
                var user = new GalviZaUser
                {
                    Id = Guid.NewGuid().ToString(),
                    UserName = "info@company.example",
                    NormalizedUserName = normalizer.NormalizeName("info@company.example"),
                    Email = "info@company.example",
                    NormalizedEmail = normalizer.NormalizeName("info@company.example"),
                    FirstName = "Bootstrap",
                    LastName = "User",
                    SecurityStamp = Guid.NewGuid().ToString(),
                    EmailConfirmed = true
                };

                user.Roles.Add(new GalviZaUserRole { UserId = user.Id, RoleId = adminUiRole.Id });
                // The hasher receives the user object together with a fixed initial password.
                user.PasswordHash = passwordHasher.HashPassword(user, "Password123!");
                identityContext.Users.Add(user);
            }

            // The default policy is added only when the configuration-entry table is completely
            // empty, not merely when no "policy" key exists.
            if (!allConfigurationDbContext.ConfigurationEntries.Any())
            {
                allConfigurationDbContext.ConfigurationEntries.Add(policyConfig);
            }
        }

        /// <summary>
        /// Finds identity resources with no extended row of the same name and adds one for each,
        /// holding the name and its normalized form. The query runs when AddRange enumerates it,
        /// after the existing extended rows were loaded into memory.
        /// </summary>
        private void BuildExtendedIdentityResources()
        {
            var existingExtendedIdentityResources = allConfigurationDbContext.ExtendedIdentityResources.ToList();

            var newExtendedIdentityResources = allConfigurationDbContext.IdentityResources.ToList()
                .Where(existingIdentityResource => existingExtendedIdentityResources
                    .All(extendedIdentityResource => existingIdentityResource.Name != extendedIdentityResource.IdentityResourceName))
                .Select(resource => new Entities.IdentityServer.ExtendedIdentityResource
                {
                    IdentityResourceName = resource.Name,
                    NormalizedName = normalizer.NormalizeName(resource.Name)
                });

            allConfigurationDbContext.ExtendedIdentityResources.AddRange(newExtendedIdentityResources);
        }

        /// <summary>
        /// Same matching by name as for identity resources, applied to API resources. Both tables
        /// are loaded into memory before comparing.
        /// </summary>
        private void BuildExtendedResources()
        {
            var existingExtendedApiResources = allConfigurationDbContext.ExtendedApiResources.ToList();

            var newExtendedResources = allConfigurationDbContext.ApiResources.ToList()
                .Where(existingApiResource => existingExtendedApiResources
                    .All(extendedApiResource => existingApiResource.Name != extendedApiResource.ApiResourceName))
                .Select(resource => new Entities.IdentityServer.ExtendedApiResource
                {
                    ApiResourceName = resource.Name,
                    NormalizedName = normalizer.NormalizeName(resource.Name)
                }).ToList();

            allConfigurationDbContext.ExtendedApiResources.AddRange(newExtendedResources);
        }

        /// <summary>
        /// Adds an extended row for each client whose ClientId has no extended row yet, copying the
        /// description and normalizing both ID and name.
        /// </summary>
        private void BuildExtendedClients()
        {
            var extendedClients = allConfigurationDbContext.ExtendedClients.ToList();
            var allClients = allConfigurationDbContext.Clients.ToList();
            var newExtendedClients = new List<Entities.IdentityServer.ExtendedClient>();

            foreach (var existingClient in allClients.Where(existingClient => extendedClients.All(extendedClient => existingClient.ClientId != extendedClient.ClientId)).ToList())
            {
                var newExtendedClient = new Entities.IdentityServer.ExtendedClient
                {
                    ClientId = existingClient.ClientId,
                    Description = existingClient.Description,
                    NormalizedClientId = normalizer.NormalizeName(existingClient.ClientId),
                    NormalizedClientName = normalizer.NormalizeName(existingClient.ClientName),
                };

                // Only the "saml2p" and "wsfed" protocol types set a client type; any other
                // protocol keeps the default value of GenericClientType.
                switch (existingClient.ProtocolType)
                {
                    case "saml2p":
                        newExtendedClient.ClientType = GenericClientType.Saml;
                        break;
                    case "wsfed":
                        newExtendedClient.ClientType = GenericClientType.WsFed;
                        break;
                }
                newExtendedClients.Add(newExtendedClient);
            }

            allConfigurationDbContext.ExtendedClients.AddRange(newExtendedClients);
        }

        /// <summary>
        /// Creates the admin UI client when absent. Otherwise it reconciles secrets, replaces
        /// outdated settings, merges URIs and origins, and then aligns the token type and API
        /// resource secrets with the reference-token setting.
        /// </summary>
        private void BootstrapAdminUIClient()
        {
            var existingClient = allConfigurationDbContext.Clients
                .Include(x => x.RedirectUris)
                .Include(x => x.PostLogoutRedirectUris)
                .Include(x => x.AllowedCorsOrigins)
                .Include(x => x.AllowedGrantTypes)
                .Include(x => x.ClientSecrets)
                .FirstOrDefault(x => x.ClientId == adminUiClient.ClientId);

            // Loaded up front so it can be removed if the stored client has to be replaced below.
            var extendedClient = allConfigurationDbContext.ExtendedClients.FirstOrDefault(x => x.ClientId == adminUiClient.ClientId);

            if (existingClient == null)
            {
                allConfigurationDbContext.Clients.Add(adminUiClient.ToDomain());
                allConfigurationDbContext.ExtendedClients.Add(adminUiClient.ToExtendedClient(normalizer));
                // A new client already carries the constructor's token type, so the
                // reference-token step below is skipped for it.
                return;
            }
            else
            {
                // The configured secret replaces the existing shared secrets, so older secrets
                // stop working.
                if (IsUnknownClientSecret(existingClient, adminUIConfiguration.AdminUIClientSecret))
                {
                    // Matches the type name IsUnknownClientSecret hashes with, so on the next run
                    // the stored hash is recognised and no replacement happens.
                    const string type = "SharedSecret";
                    existingClient.ClientSecrets.RemoveAll(x => x.Type == type);
                    existingClient.ClientSecrets.Add(new global::Duende.IdentityServer.EntityFramework.Entities.ClientSecret
                    {
                        Value = Mappers.DomainMappers.HashSecret(this.adminUIConfiguration.AdminUIClientSecret, type),
                        Type = type
                    });
                }

                // Replacement keeps the old primary key but copies no other stored values. The
                // template's redirect URIs, origins and secrets take the place of whatever was
                // stored.
                if (IsOutdatedClientConfiguration(existingClient))
                {
                    allConfigurationDbContext.Clients.Remove(existingClient);
                    if (extendedClient != null)
                        allConfigurationDbContext.ExtendedClients.Remove(extendedClient);

                    var id = existingClient.Id;
                    existingClient = adminUiClient.ToDomain();
                    existingClient.Id = id;

                    allConfigurationDbContext.Clients.Add(existingClient);
                    allConfigurationDbContext.ExtendedClients.Add(adminUiClient.ToExtendedClient(normalizer));
                }

                // URIs and origins from the template are only ever added, never removed. After
                // UIUrl changes, both the old and the new redirect URIs stay registered.
                foreach (var item in adminUiClient.RedirectUris.Where(x => existingClient.RedirectUris.All(y => x != y.RedirectUri)).ToList())
                {
                    existingClient.RedirectUris.Add(new global::Duende.IdentityServer.EntityFramework.Entities.ClientRedirectUri
                    {
                        RedirectUri = item
                    });
                }

                foreach (var item in adminUiClient.PostLogoutRedirectUris.Where(x => existingClient.PostLogoutRedirectUris.All(y => x != y.PostLogoutRedirectUri)).ToList())
                {
                    existingClient.PostLogoutRedirectUris.Add(new global::Duende.IdentityServer.EntityFramework.Entities.ClientPostLogoutRedirectUri
                    {
                        PostLogoutRedirectUri = item
                    });
                }

                foreach (var item in adminUiClient.AllowedCorsOrigins.Where(x => existingClient.AllowedCorsOrigins.All(y => x != y.Origin)).ToList())
                {
                    existingClient.AllowedCorsOrigins.Add(new global::Duende.IdentityServer.EntityFramework.Entities.ClientCorsOrigin
                    {
                        Origin = item
                    });
                }

                // Forced on every run, so the admin client stays locked against editing even if it
                // was unlocked in the database.
                existingClient.NonEditable = true;
            }

            // Looked up by the admin API resource's name with its secrets loaded. When it is not
            // found, the client's token type is left untouched.
            var apiResource = allConfigurationDbContext.ApiResources.Include(x => x.Secrets).FirstOrDefault(x => x.Name == adminApiResource.Name);
            if (apiResource != null)
            {
                if (adminUIConfiguration.ReferenceTokenOptions.UseReferenceTokens)
                {
                    // 1 is the stored value for reference tokens, mirroring the constructor's
                    // choice.
                    existingClient.AccessTokenType = 1;
                    // A secret is added only when the resource has none, so an existing secret is
                    // not replaced even when the configured value has changed.
                    if (!apiResource.Secrets.Any())
                    {
                        apiResource.Secrets.Add(new Secret { Type = IdentityServerConstants.SecretTypes.SharedSecret, Value = adminUIConfiguration.ReferenceTokenOptions.Secret }.ToApiSecret());
                    }
                }
                else
                {
                    // Switching back to JWT tokens (value 0) removes every secret on the admin API
                    // resource, not only the one added here.
                    existingClient.AccessTokenType = 0;
                    apiResource.Secrets.Clear();
                }
                allConfigurationDbContext.Clients.Update(existingClient);
                allConfigurationDbContext.ApiResources.Update(apiResource);
            }
        }

        /// <summary>
        /// True when any of the four template settings is missing. A client with no grant types at
        /// all counts as outdated, because All over an empty list is true.
        /// </summary>
        public static bool IsOutdatedClientConfiguration(global::Duende.IdentityServer.EntityFramework.Entities.Client existingClient)
        {
            return existingClient.AllowedGrantTypes.All(x => x.GrantType != OidcConstants.GrantTypes.AuthorizationCode) ||
                !existingClient.RequirePkce ||
                !existingClient.AllowOfflineAccess ||
                !existingClient.RequireClientSecret;
        }

        /// <summary>
        /// Hashes the configured secret with the shared-secret type and compares it to each stored
        /// value. A client with no secrets yields true, because All over an empty list is true.
        /// </summary>
        public static bool IsUnknownClientSecret(global::Duende.IdentityServer.EntityFramework.Entities.Client existingClient, string adminUIClientSecret)
        {
            return existingClient.ClientSecrets.All(x => x.Value != Mappers.DomainMappers.HashSecret(adminUIClientSecret, nameof(IdentityServerConstants.SecretTypes.SharedSecret)));
        }
    }
}

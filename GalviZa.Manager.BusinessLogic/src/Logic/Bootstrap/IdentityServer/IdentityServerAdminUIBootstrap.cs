/*
 * Seeds and repairs the identity server configuration store so the admin UI can run. Initialize is
 * the single entry point and calls the private steps in a fixed order. It loads the stored
 * bootstrap settings and backfills extended rows for clients, API resources and identity resources
 * that lack them. It then ensures the admin and webhook scopes, resources, webhook settings and
 * admin UI client exist with the expected values. Unless bootstrapping is disabled, it also
 * ensures the administrator role and, on an empty user store, a first user in that role; database
 * changes are only staged on the shared context, and none of the methods here save them.
 */
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Bootstrap;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using GalviZa.Manager.BusinessLogic.Entities.Identity;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerMappers;
using IdentityServer4.EntityFramework.Entities;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Cydetra.CustomIdentity.Interfaces;
using Cydetra.CustomIdentity.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Client = IdentityServer4.EntityFramework.Entities.Client;
using Secret = GalviZa.Manager.BusinessLogic.Entities.Services.Secret;

namespace GalviZa.Manager.BusinessLogic.Logic.Bootstrap.IdentityServer
{
    /// <summary>
    /// Most steps look for existing rows or settings before adding anything, so a repeat run
    /// against a seeded database mostly skips them. The admin UI client is the exception: it is
    /// marked non-editable and, when the admin API resource exists, updated on every run.
    /// </summary>
    public class IdentityServerAdminUiBootstrap : IAdminUiBootstrap
    {
        private readonly IAdminUIConfiguration adminUIConfiguration;
        private readonly IdentityServerAllConfigurationDbContext allConfigurationDbContext;
        private readonly ISSOUserStore userStore;
        private readonly ISSORoleStore roleStore;
        private readonly ILookupNormalizer normalizer;

        /// <summary>
        /// Holds the predefined admin UI entities (role, scopes, resources, client, policy entry)
        /// built from configuration; its AdminUiRole is replaced by the stored role once one is
        /// found.
        /// </summary>
        private readonly BootstrapEntityStore entityStore;

        /// <summary>
        /// Filled by InitializeBootstrapConfiguration at the start of Initialize and read by
        /// AddBootstrapUserIfNoUsersAvailable, so it is null until Initialize has run.
        /// </summary>
        private BootstrapConfiguration bootstrapConfiguration;

        public IdentityServerAdminUiBootstrap(IdentityServerAllConfigurationDbContext allConfigurationDbContext,
            ISSOStoreFactory storeFactory,
            ILookupNormalizer normalizer,
            IAdminUIConfiguration adminUIConfiguration)
        {
            // Checked on its own because it is used at once to create the stores, while the other
            // arguments are only kept.
            ArgumentNullException.ThrowIfNull(storeFactory);

            this.userStore = storeFactory.CreateUserStore();
            this.roleStore = storeFactory.CreateRoleStore();
            this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
            this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
            this.adminUIConfiguration = adminUIConfiguration ?? throw new ArgumentNullException(nameof(adminUIConfiguration));

            // Built once here so every step of Initialize works from one shared set of entity
            // definitions.
            entityStore = new BootstrapEntityStore(adminUIConfiguration, normalizer);
        }

        public async Task Initialize()
        {
            // Must come first, because AddBootstrapUserIfNoUsersAvailable reads the settings it
            // loads.
            this.InitializeBootstrapConfiguration();

            // Backfill runs only when the extended table has fewer rows than the base table, for
            // example 5 clients and 4 extended clients. Equal counts skip it even if the rows do
            // not pair up by name.
            if (this.allConfigurationDbContext.ExtendedClients.Count() < this.allConfigurationDbContext.Clients.Count())
            {
                this.BuildExtendedClients();
            }

            if (this.allConfigurationDbContext.ExtendedApiResources.Count() < this.allConfigurationDbContext.ApiResources.Count())
            {
                this.BuildExtendedResources();
            }

            if (this.allConfigurationDbContext.ExtendedIdentityResources.Count() < this.allConfigurationDbContext.IdentityResources.Count())
            {
                this.BuildExtendedIdentityResources();
            }

            // Each of the following adds its own extended row next to any base row it creates, so
            // none of them depends on the backfill above.
            this.CheckForAdminUIResourcesAndCorrectValues();

            this.CheckForWebhookScopeAndResource();

            // Runs after the webhook scope is ensured, since a webhook client it creates is
            // limited to that scope's name.
            this.CheckIfWebookConfigInDatabase();

            this.BootstrapAdminUIClient();

            if (!adminUIConfiguration.DisableBootstrap)
            {
                // Role before user: finding an existing role swaps it into the entity store, so
                // the bootstrap user is added to the stored role rather than a fresh instance.
                await AddAdminUIAdministratorRole();

                await AddBootstrapUserIfNoUsersAvailable();
            }

            // Seeds the policy entry only when the configuration entry table is completely empty.
            if (!this.allConfigurationDbContext.ConfigurationEntries.Any())
            {
                this.allConfigurationDbContext.ConfigurationEntries.Add(entityStore.PolicyConfig);
            }
        }

        private async Task AddBootstrapUserIfNoUsersAvailable()
        {
            // Creates a user only on an empty user store and only when the stored bootstrap
            // settings allow it, so an installation that already has users never gets this
            // account.
            if ((await userStore.GetUsersCount()) == 0 && !bootstrapConfiguration.PreventDefaultUserBootstrap)
            {
                var bootstrapUser = new SSOUser
                {
                    Id = Guid.NewGuid().ToString(),
                    UserName = "bootstrap.user@vendor.example",
                    Email = "bootstrap.user@vendor.example",
                    FirstName = "Bootstrap",
                    LastName = "User",
                    SecurityStamp = Guid.NewGuid().ToString(),
                };

                // Boi eh, make sure we never set the default to be unverified...
                bootstrapUser.Claims.Add(new SSOClaim("email_verified", true.ToString().ToLowerInvariant()));

                // AdminUiRole here is the stored role when AddAdminUIAdministratorRole found one,
                // otherwise the instance it has just created.
                await this.userStore.CreateUserWithPassword(bootstrapUser, "Password123!");
                await this.roleStore.AddUsersToRole(this.entityStore.AdminUiRole, new List<ISSOUser>() { bootstrapUser });
            }
        }

        private async Task AddAdminUIAdministratorRole()
        {
            // Looks the role up by its normalized name, with the default ordering, asking only for
            // the listed fields.
            var searchFilter = new RoleSearchFilter(normalizer.NormalizeName(entityStore.AdminUiRole.Name),
              new List<RoleOrderBy> { default(RoleOrderBy) },
              new List<RoleFields>
              {
                    RoleFields.Name,
                    RoleFields.NormalizedName,
                    RoleFields.Description,
                    RoleFields.Id
              }
            );
            IEnumerable<ISSORole> existingRoles = await this.roleStore.Get(searchFilter);

            // No match creates the role from the entity store's definition; a match replaces that
            // definition, so later steps use the stored role and its Id.
            if (existingRoles.FirstOrDefault() == null)
            {
                await this.roleStore.CreateRole(entityStore.AdminUiRole);
            }
            else
            {
                this.entityStore.AdminUiRole = existingRoles.FirstOrDefault() as SSORole;
            }
        }

        private void CheckIfWebookConfigInDatabase()
        {
            // Webhook settings are written once; if a webhooks entry exists, nothing here changes
            // it, even when the endpoints in configuration change.
            if (!this.allConfigurationDbContext.ConfigurationEntries.Any(x => x.Key == "webhooks"))
            {
                var webhookConfiguration = new WebhookConfiguration();

                bool atLeastOneEndpointAvailable = false;

                // Each configured endpoint enables its webhook, sets its URL and ties it to the
                // webhook scope; an unset endpoint leaves that webhook as WebhookConfiguration
                // created it.
                if (!string.IsNullOrEmpty(this.adminUIConfiguration.PasswordResetEndpoint))
                {
                    webhookConfiguration.Webhooks[WebhookNames.PasswordReset].Enabled = true;
                    webhookConfiguration.Webhooks[WebhookNames.PasswordReset].ScopeName = this.entityStore.UiWebHookScope.Name;
                    webhookConfiguration.Webhooks[WebhookNames.PasswordReset].Url = this.adminUIConfiguration.PasswordResetEndpoint;
                    atLeastOneEndpointAvailable = true;
                }

                if (!string.IsNullOrEmpty(this.adminUIConfiguration.RegistrationConfirmationEndpoint))
                {
                    webhookConfiguration.Webhooks[WebhookNames.UserRegistration].Enabled = true;
                    webhookConfiguration.Webhooks[WebhookNames.UserRegistration].ScopeName = this.entityStore.UiWebHookScope.Name;
                    webhookConfiguration.Webhooks[WebhookNames.UserRegistration].Url = this.adminUIConfiguration.RegistrationConfirmationEndpoint;
                    atLeastOneEndpointAvailable = true;
                }

                if (!string.IsNullOrEmpty(this.adminUIConfiguration.ResetMFAEndpoint))
                {
                    webhookConfiguration.Webhooks[WebhookNames.MfaReset].Enabled = true;
                    webhookConfiguration.Webhooks[WebhookNames.MfaReset].ScopeName = this.entityStore.UiWebHookScope.Name;
                    webhookConfiguration.Webhooks[WebhookNames.MfaReset].Url = this.adminUIConfiguration.ResetMFAEndpoint;
                    atLeastOneEndpointAvailable = true;
                }

                // A client is set up when any endpoint is configured or when both a client id and
                // a secret are given. For example, with only PasswordResetEndpoint set, the client
                // id becomes admin_ui_webhooks and the secret a new random Guid. With neither, the
                // entry is still stored, but without client credentials.
                if (atLeastOneEndpointAvailable || (!string.IsNullOrEmpty(this.adminUIConfiguration.ClientId) && !string.IsNullOrEmpty(this.adminUIConfiguration.ClientSecret)))
                {
                    webhookConfiguration.ClientId = string.IsNullOrEmpty(this.adminUIConfiguration.ClientId) ? "admin_ui_webhooks" : this.adminUIConfiguration.ClientId;
                    // The plain secret stays in the serialized settings, while the client below
                    // stores only its hash.
                    webhookConfiguration.ClientSecret = string.IsNullOrEmpty(this.adminUIConfiguration.ClientSecret) ? Guid.NewGuid().ToString() : this.adminUIConfiguration.ClientSecret;

                    // An existing client with this id is reused as it is, so its secrets and
                    // scopes are not checked against the values chosen here.
                    if (!this.allConfigurationDbContext.Clients.Any(client => client.ClientId == webhookConfiguration.ClientId))
                    {
                        var client = new DuendeClient()
                        {
                            ClientType = GenericClientType.Machine,
                            ClientId = webhookConfiguration.ClientId,
                            ClientName = webhookConfiguration.ClientId,
                            ClientSecrets = new List<Secret>
                            {
                        new Secret
                        {
                            // The same type name is used when the admin UI client secret is hashed
                            // and compared.
                            Type = "SharedSecret",
                            Value = DomainMappers.HashSecret(webhookConfiguration.ClientSecret, "SharedSecret")
                        }
                            },
                            AllowedScopes = new List<string> { entityStore.UiWebHookScope.Name },
                            AllowedGrantTypes = GrantTypes.ClientCredentials
                        };

                        // Base and extended rows are added together, so this client does not open
                        // the count gap that triggers BuildExtendedClients.
                        this.allConfigurationDbContext.Clients.Add(client.ToIdentityServerEntity());
                        this.allConfigurationDbContext.ExtendedClients.Add(client.ToExtendedClient(this.normalizer));
                    }
                }

                // Stored as a JSON string under the key that the check at the top of this method
                // looks for.
                this.allConfigurationDbContext.ConfigurationEntries.Add(new ConfigurationEntry()
                {
                    Key = "webhooks",
                    Value = System.Text.Json.JsonSerializer.Serialize(webhookConfiguration)
                });
            }
        }

        private void CheckForWebhookScopeAndResource()
        {
            // Checks whether any API resource carries the webhook scope, not whether the webhook
            // resource exists by name.
            if (!this.allConfigurationDbContext.ApiResources.Any(x => x.Scopes.Any(y => y.Scope == this.entityStore.UiWebHookScope.Name)))
            {
                // The scope may already exist on its own, so it is added only if missing, while
                // the resource and its extended row are added unconditionally here.
                this.AddApiScopeIfMissing(this.entityStore.UiWebHookScope.ToIdentityServerEntity());
                allConfigurationDbContext.ApiResources.Add(this.entityStore.UiWebhookResource.ToIdentityServerEntity());
                this.allConfigurationDbContext.ExtendedApiResources.Add(entityStore.UiWebhookResource.ToExtendedApiResource(this.normalizer));
            }
        }

        private void AddApiScopeIfMissing(ApiScope apiScope)
        {
            // Matches by scope name against rows already in the database.
            if (!this.allConfigurationDbContext.ApiScopes.Any(x => x.Name == apiScope.Name))
            {
                this.allConfigurationDbContext.ApiScopes.Add(apiScope);
            }
        }

        private void CheckForAdminUIResourcesAndCorrectValues()
        {
            // If no resource carries the admin API scope, both admin scopes and the admin resource
            // are created; otherwise the existing admin scope is brought up to date instead.
            if (!this.allConfigurationDbContext.ApiResources.Any(apiResource => apiResource.Scopes.Any(resourceScope => resourceScope.Scope == this.entityStore.AdminApiScope.Name)))
            {
                this.AddApiScopeIfMissing(this.entityStore.AdminApiScope.ToIdentityServerEntity());
                this.AddApiScopeIfMissing(this.entityStore.AdminApiReadOnlyScope.ToIdentityServerEntity());
                this.allConfigurationDbContext.ApiResources.Add(this.entityStore.AdminApiResource.ToIdentityServerEntity());
                this.allConfigurationDbContext.ExtendedApiResources.Add(this.entityStore.AdminApiResource.ToExtendedApiResource(this.normalizer));
            }
            else
            {
                // Includes UserClaims so the checks below see the stored claims before deciding to
                // add one.
                var currentScope = this.allConfigurationDbContext.ApiScopes.Include(apiScope => apiScope.UserClaims).FirstOrDefault(apiScope => apiScope.Name == this.entityStore.AdminApiScope.Name);
                if (currentScope != null)
                {
                    // The role and name claims are added only when absent, so repeated runs leave
                    // exactly one of each.
                    if (currentScope.UserClaims.All(uc => uc.Type != "role"))
                    {
                        currentScope.UserClaims.Add(new ApiScopeClaim() { Type = "role" });
                    }
                }

                if (currentScope != null)
                {
                    if (currentScope.UserClaims.All(uc => uc.Type != "name"))
                    {
                        currentScope.UserClaims.Add(new ApiScopeClaim() { Type = "name" });
                    }
                }
            }

            // The admin UI identity resource is checked by name, separately from the API branch
            // above.
            if (!this.allConfigurationDbContext.IdentityResources.Any(x => x.Name == this.entityStore.AdminUiResource.Name))
            {
                this.allConfigurationDbContext.IdentityResources.Add(entityStore.AdminUiResource.ToIdentityServerEntity());
                this.allConfigurationDbContext.ExtendedIdentityResources.Add(entityStore.AdminUiResource.ToExtendedIdentityResource(this.normalizer));
            }
        }

        private void BuildExtendedIdentityResources()
        {
            // Loaded into memory so the name comparison below runs in code rather than as a
            // database query.
            List<ExtendedIdentityResource> existingExtendedIdentityResources = this.allConfigurationDbContext.ExtendedIdentityResources.ToList();

            // Keeps identity resources whose name matches no IdentityResourceName and builds one
            // extended row for each; the sequence is deferred and is enumerated by AddRange.
            IEnumerable<ExtendedIdentityResource> newExtendedIdentityResources = this.allConfigurationDbContext.IdentityResources.ToList().Where(
                (IdentityResource existingIdentityResource) =>
                    existingExtendedIdentityResources.All((ExtendedIdentityResource extendedIdentityResource) => existingIdentityResource.Name != extendedIdentityResource.IdentityResourceName)).Select(
                                                                                                                    (IdentityResource resource) => new ExtendedIdentityResource
                                                                                                                    {
                                                                                                                        IdentityResourceName = resource.Name,
                                                                                                                        NormalizedName = this.normalizer.NormalizeName(resource.Name)
                                                                                                                    });

            this.allConfigurationDbContext.ExtendedIdentityResources.AddRange(newExtendedIdentityResources);
        }

        private void BuildExtendedResources()
        {
            List<ExtendedApiResource> existingExtendedApiResources = this.allConfigurationDbContext.ExtendedApiResources.ToList();

            // Same matching as for identity resources, by resource name against ApiResourceName,
            // but turned into a list before AddRange.
            List<ExtendedApiResource> newExtendedApiResources = this.allConfigurationDbContext.ApiResources.ToList().Where(
                (ApiResource existingApiResource) =>
                    existingExtendedApiResources.All((ExtendedApiResource extendedApiResource) => existingApiResource.Name != extendedApiResource.ApiResourceName)).Select(
                                                                                                                    (ApiResource resource) => new ExtendedApiResource
                                                                                                                    {
                                                                                                                        ApiResourceName = resource.Name,
                                                                                                                        NormalizedName = this.normalizer.NormalizeName(resource.Name)
                                                                                                                    }).ToList();

            this.allConfigurationDbContext.ExtendedApiResources.AddRange(newExtendedApiResources);
        }

        private void BuildExtendedClients()
        {
            List<ExtendedClient> extendedClients = this.allConfigurationDbContext.ExtendedClients.ToList();

            List<Client> clients = this.allConfigurationDbContext.Clients.ToList();

            var newExtendedClients = new List<ExtendedClient>();

            // Clients are paired with extended rows by ClientId, and only unpaired clients get a
            // new row.
            foreach (Client existingClient in clients.Where(existingClient => extendedClients.All(extendedClient => existingClient.ClientId != extendedClient.ClientId)).ToList())
            {
                var newExtendedClient = new ExtendedClient
                {
                    ClientId = existingClient.ClientId,
                    NormalizedClientId = this.normalizer.NormalizeName(existingClient.ClientId),
                    NormalizedClientName = this.normalizer.NormalizeName(existingClient.ClientName)
                };

                // Only the saml2p and wsfed protocol types set a client type; any other value,
                // such as oidc, leaves ClientType at its default.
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

            this.allConfigurationDbContext.ExtendedClients.AddRange(newExtendedClients);
        }

        private void BootstrapAdminUIClient()
        {
            // These collections are loaded because the code below reads them: AllowedGrantTypes
            // feeds IsOutdatedClientConfiguration, ClientSecrets feeds IsUnknownClientSecret, and
            // the URI lists are merged.
            var existingClient = this.allConfigurationDbContext.Clients
            .Include(x => x.RedirectUris)
            .Include(x => x.PostLogoutRedirectUris)
            .Include(x => x.AllowedCorsOrigins)
            .Include(x => x.AllowedGrantTypes)
            .Include(x => x.ClientSecrets)
            .FirstOrDefault(x => x.ClientId == this.entityStore.AdminUiClient.ClientId);

            var existingExtendedClient = this.allConfigurationDbContext.ExtendedClients.FirstOrDefault(x => x.ClientId == this.entityStore.AdminUiClient.ClientId);

            // A missing client is created from the entity store together with its extended row,
            // and the update path below is skipped.
            if (existingClient == null)
            {
                this.allConfigurationDbContext.Clients.Add(entityStore.AdminUiClient.ToIdentityServerEntity());
                this.allConfigurationDbContext.ExtendedClients.Add(entityStore.AdminUiClient.ToExtendedClient(this.normalizer));
            }
            else
            {
                // When the configured secret matches no stored hash, every shared secret is
                // dropped and replaced by the hash of the configured one.
                if (IsUnknownClientSecret(existingClient, this.adminUIConfiguration.AdminUIClientSecret))
                {
                    const string sharedSecret = "SharedSecret";
                    existingClient.ClientSecrets.RemoveAll(x => x.Type == sharedSecret);
                    existingClient.ClientSecrets.Add(new ClientSecret { Value = DomainMappers.HashSecret(this.adminUIConfiguration.AdminUIClientSecret, sharedSecret), Type = sharedSecret });
                }

                // An outdated client is replaced wholesale by the entity store's definition. The
                // secret change above was made on the removed instance; the replacement takes its
                // secrets from that definition.
                if (IsOutdatedClientConfiguration(existingClient))
                {
                    this.allConfigurationDbContext.Clients.Remove(existingClient);

                    if (existingExtendedClient != null)
                    {
                        this.allConfigurationDbContext.ExtendedClients.Remove(existingExtendedClient);
                    }

                    // Read before existingClient is reassigned to the new entity below.
                    int existingClientId = existingClient.Id;

                    // ensure we update the existing, rather than looking to create a new client
                    existingClient = this.entityStore.AdminUiClient.ToIdentityServerEntity();
                    existingClient.Id = existingClientId;

                    this.allConfigurationDbContext.Clients.Add(existingClient);
                    this.allConfigurationDbContext.ExtendedClients.Add(entityStore.AdminUiClient.ToExtendedClient(this.normalizer));
                }

                // Adds only those entity store redirect URIs not already on the client, and keeps
                // any extra ones already there. The same merge follows for post-logout URIs and
                // CORS origins.
                foreach (string existingRedirectUri in this.entityStore.AdminUiClient.RedirectUris.Where(x => existingClient.RedirectUris.All(y => x != y.RedirectUri)).ToList())
                {
                    existingClient.RedirectUris.Add(new ClientRedirectUri { RedirectUri = existingRedirectUri });
                }

                foreach (string existingPostLogoutRedirectUri in this.entityStore.AdminUiClient.PostLogoutRedirectUris.Where(x => existingClient.PostLogoutRedirectUris.All(y => x != y.PostLogoutRedirectUri)).ToList())
                {
                    existingClient.PostLogoutRedirectUris.Add(new ClientPostLogoutRedirectUri { PostLogoutRedirectUri = existingPostLogoutRedirectUri });
                }

                foreach (string existingAllowedCorsOrigin in this.entityStore.AdminUiClient.AllowedCorsOrigins.Where(x => existingClient.AllowedCorsOrigins.All(y => x != y.Origin)).ToList())
                {
                    existingClient.AllowedCorsOrigins.Add(new ClientCorsOrigin { Origin = existingAllowedCorsOrigin });
                }

                // Set on every run, whether or not anything else changed.
                existingClient.NonEditable = true;

                // Secrets are included because they are replaced below rather than merged.
                var adminApiResource = this.allConfigurationDbContext.ApiResources.Include(x => x.Secrets).FirstOrDefault(x => x.Name == this.entityStore.AdminApiResource.Name);

                if (adminApiResource != null)
                {
                    // The access token type and the resource secrets are reset from the entity
                    // store, and both entities are marked for update, only when the admin API
                    // resource exists.
                    existingClient.AccessTokenType = (int)this.entityStore.AdminUiClient.AccessTokenType;
                    adminApiResource.Secrets = this.entityStore.AdminApiResource.ApiSecrets.Select(x => x.ToIdentityServerApiSecret()).ToList();
                    this.allConfigurationDbContext.Clients.Update(existingClient);
                    this.allConfigurationDbContext.ApiResources.Update(adminApiResource);
                }
            }
        }

        private void InitializeBootstrapConfiguration()
        {
            // Settings come from the bootstrapconfig entry; a missing entry or an empty value
            // gives default settings rather than an error.
            var existingConfigurationEntry = this.allConfigurationDbContext.ConfigurationEntries.FirstOrDefault(configurationEntry => configurationEntry.Key == "bootstrapconfig");

            this.bootstrapConfiguration = !string.IsNullOrEmpty(existingConfigurationEntry?.Value) ?
                                                JsonSerializer.Deserialize<BootstrapConfiguration>(existingConfigurationEntry.Value) :
                                                new BootstrapConfiguration();
        }

        /// <summary>
        /// True when any one condition fails: the client lacks the authorization_code grant, or
        /// PKCE, offline access or a client secret is not required. Callers must have loaded
        /// AllowedGrantTypes, as BootstrapAdminUIClient does.
        /// </summary>
        public static bool IsOutdatedClientConfiguration(Client existingClient)
        {
            return (existingClient.AllowedGrantTypes.All(x => x.GrantType != "authorization_code"))
                || !existingClient.RequirePkce
                || !existingClient.AllowOfflineAccess
                || !existingClient.RequireClientSecret;
        }

        static bool IsUnknownClientSecret(Client existingClient, string adminUIClientSecret)
        {
            // Hashes the configured secret and compares it with each stored value; true when none
            // match, which includes a client with no secrets at all.
            return existingClient.ClientSecrets.All(x => x.Value != DomainMappers.HashSecret(adminUIClientSecret, "SharedSecret"));
        }
    }
}

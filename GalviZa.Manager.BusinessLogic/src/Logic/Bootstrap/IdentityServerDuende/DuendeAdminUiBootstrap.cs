/*
 * Brings the identity server's configuration store and its user and role stores into the shape the
 * admin UI expects, all driven by Initialize. Initialize reads the stored bootstrap settings, adds
 * extended rows for clients and resources that lack them, and ensures the admin API, identity and
 * webhook resources and the webhook configuration entry exist. It then creates or repairs the
 * admin UI client. Unless bootstrap is disabled, it also ensures the administrator role and, if
 * the user store is empty, adds a bootstrap user to that role. Configuration changes are staged on
 * the shared DbContext, while role and user changes go through the factory-made stores.
 */
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Bootstrap;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using GalviZa.Manager.BusinessLogic.Entities.Identity;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Cydetra.CustomIdentity.Interfaces;
using Cydetra.CustomIdentity.Models;
using System.Text.Json;
using ApiResource = Duende.IdentityServer.EntityFramework.Entities.ApiResource;
using Client = Duende.IdentityServer.EntityFramework.Entities.Client;
using Secret = GalviZa.Manager.BusinessLogic.Entities.Services.Secret;

namespace GalviZa.Manager.BusinessLogic.Logic.Bootstrap.IdentityServerDuende;

public class DuendeAdminUiBootstrap : IAdminUiBootstrap
{
    private readonly IAdminUIConfiguration adminUiConfiguration;
    private readonly DuendeAllConfigurationDbContext allConfigurationDbContext;
    private readonly ISSOUserStore userStore;
    private readonly ISSORoleStore roleStore;
    private readonly ILookupNormalizer normalizer;
    private readonly BootstrapEntityStore entityStore;
    /// <summary>
    /// Set by InitializeBootstrapConfiguration at the start of Initialize and read by
    /// AddBootstrapUserIfNoUsersAvailable, so it is null until Initialize has run.
    /// </summary>
    private BootstrapConfiguration bootstrapConfiguration;

    /// <summary>
    /// All four dependencies are required. The user and role stores are created once here from the
    /// factory, and the entity store builds the default admin UI entities from the same
    /// configuration used for the checks below.
    /// </summary>
    public DuendeAdminUiBootstrap(
        DuendeAllConfigurationDbContext allConfigurationDbContext,
        ISSOStoreFactory storeFactory,
        ILookupNormalizer normalizer,
        IAdminUIConfiguration adminUiConfiguration)
    {
        ArgumentNullException.ThrowIfNull(storeFactory, nameof(storeFactory));
        this.userStore = storeFactory.CreateUserStore();
        this.roleStore = storeFactory.CreateRoleStore();

        this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
        this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        this.adminUiConfiguration = adminUiConfiguration ?? throw new ArgumentNullException(nameof(adminUiConfiguration));
        this.entityStore = new BootstrapEntityStore(adminUiConfiguration);
    }

    public async Task Initialize()
    {
        // Must come first, because AddBootstrapUserIfNoUsersAvailable reads the deserialized
        // settings later in this method.
        this.InitializeBootstrapConfiguration();

        // Extended clients are rebuilt only when there are fewer of them than clients. Equal or
        // larger counts skip the pass even if individual pairs differ.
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

        // The resource checks run after the backfill passes, so the rows they add are paired with
        // their own extended rows and are not matched again by the passes above.
        this.CheckForAdminUiResourcesAndCorrectValues();

        // The webhook scope must be ensured before the webhook configuration, because a webhook
        // client created there is granted this scope by name.
        this.CheckForWebhookScopeAndResource();
        this.CheckIfWebhookConfigInDatabase();

       
        this.BootstrapAdminUiClient();

        // Role and user bootstrap both depend on the store factory, and are both skipped as a pair
        // when bootstrap is disabled.
        if (!this.adminUiConfiguration.DisableBootstrap)
        {
            // The role is resolved before the user step, because the user is added to whatever
            // role object the entity store holds after this call.
            await this.AddAdminUiAdministratorRole();
            await this.AddBootstrapUserIfNoUsersAvailable();
        }

        // The policy entry is added only when no entry with its key exists, so an edited policy is
        // never overwritten.
        if (!this.allConfigurationDbContext.ConfigurationEntries.Any(x => x.Key == entityStore.PolicyConfig.Key))
        {
            this.allConfigurationDbContext.ConfigurationEntries.Add(this.entityStore.PolicyConfig);
        }
    }

    private async Task AddBootstrapUserIfNoUsersAvailable()
    {
        // Both conditions are needed: the store must report zero users, and the stored bootstrap
        // settings must not forbid the default user. Any existing user suppresses creation.
        if (await this.userStore.GetUsersCount() == 0 && !bootstrapConfiguration.PreventDefaultUserBootstrap)
        {
            SSOUser bootstrapUser = new SSOUser
            {
                Id = Guid.NewGuid().ToString(),
                UserName = "info@company.example",
                Email = "info@company.example",
                FirstName = "Bootstrap",
                LastName = "User",
                SecurityStamp = Guid.NewGuid().ToString()
            };
            // true.ToString() yields "True", so it is lowercased to give the claim value "true".
            bootstrapUser.Claims.Add(new SSOClaim("email_verified", true.ToString().ToLowerInvariant()));

            await this.userStore.CreateUserWithPassword(bootstrapUser, "Password123!");
            // The role passed here is either the freshly created default role or the stored role
            // found by AddAdminUiAdministratorRole.
            await this.roleStore.AddUsersToRole(this.entityStore.AdminUiRole, new List<ISSOUser> { bootstrapUser });
        }
    }

    private async Task AddAdminUiAdministratorRole()
    {
        // The lookup uses the normalized role name and returns only the name, normalized name,
        // description and id fields.
        var filter = new RoleSearchFilter(
            normalizer.NormalizeName(this.entityStore.AdminUiRole.Name),
            new List<RoleOrderBy> { RoleOrderBy.RoleName },
            new List<RoleFields> { RoleFields.RoleName, RoleFields.NormalizedRoleName, RoleFields.RoleDescription, RoleFields.RoleId }
        );

        // Only the first match is used. When no role exists, the default role is created.
        // Otherwise the stored role replaces the entity store's instance, so later role
        // assignments refer to the stored record.
        var currentAdminUiRole = (await this.roleStore.Get(filter)).FirstOrDefault();
        if (currentAdminUiRole == null)
        {
            await roleStore.CreateRole(this.entityStore.AdminUiRole);
        }
        else
        {
            this.entityStore.AdminUiRole = currentAdminUiRole as SSORole;
        }
    }

    /// <summary>
    /// Enables one webhook entry when its endpoint is configured, and skips it on a null or empty
    /// endpoint. The ref flag is only ever set to true, so across several calls it is true when any
    /// endpoint was configured.
    /// </summary>
    private void AddWebhookTo(WebhookConfiguration webhookConfiguration, WebhookNames key, string? endpoint, ref bool createClient)
    {
        if (string.IsNullOrEmpty(endpoint))
        {
            return;
        }

        webhookConfiguration.Webhooks[key].Enabled = true;
        webhookConfiguration.Webhooks[key].ScopeName = entityStore.UiWebHookScope.Name;
        webhookConfiguration.Webhooks[key].Url = endpoint;
        createClient = true;
    }

    private void CheckIfWebhookConfigInDatabase()
    {
        // Runs only while no "webhooks" entry is stored, so a saved webhook configuration is never
        // rebuilt from settings.
        if (!this.allConfigurationDbContext.ConfigurationEntries.Any(x => x.Key == "webhooks"))
        {
            WebhookConfiguration webhookConfiguration = new WebhookConfiguration();

            bool createClient = false;

            this.AddWebhookTo(webhookConfiguration, WebhookNames.PasswordReset, adminUiConfiguration.PasswordResetEndpoint, ref createClient);
            this.AddWebhookTo(webhookConfiguration, WebhookNames.UserRegistration, adminUiConfiguration.RegistrationConfirmationEndpoint, ref createClient);
            this.AddWebhookTo(webhookConfiguration, WebhookNames.MfaReset, adminUiConfiguration.ResetMFAEndpoint, ref createClient);

            // A client is set up when any webhook endpoint was configured, or when both a client
            // id and a client secret are configured, even with no endpoints.
            if (createClient || (!string.IsNullOrEmpty(adminUiConfiguration.WebhookClientId) && !string.IsNullOrEmpty(adminUiConfiguration.WebhookClientSecret)))
            {
                // Each value falls back separately. For example, if only the password reset
                // endpoint is set, the id becomes "admin_ui_webhooks" and the secret a new GUID
                // string.
                webhookConfiguration.ClientId = !string.IsNullOrEmpty(adminUiConfiguration.WebhookClientId) ? adminUiConfiguration.WebhookClientId : "admin_ui_webhooks";
                webhookConfiguration.ClientSecret = !string.IsNullOrEmpty(adminUiConfiguration.WebhookClientSecret) ? adminUiConfiguration.WebhookClientSecret : Guid.NewGuid().ToString();

                // An existing client with the same id is left untouched, but the configuration
                // entry below still records the id and secret.
                if (!this.allConfigurationDbContext.Clients.Any(client => client.ClientId == webhookConfiguration.ClientId))
                {
                    var domainClient = new DuendeClient
                    {
                        ClientType = GenericClientType.Machine,
                        ClientId = webhookConfiguration.ClientId,
                        ClientName = webhookConfiguration.ClientId,
                        ClientSecrets = new List<Secret>
                        {
                            new Secret
                            {
                                // The client row stores the SharedSecret hash of the secret, while
                                // the configuration entry below serializes the secret as given.
                                Type = "SharedSecret",
                                Value = DomainMappers.HashSecret(webhookConfiguration.ClientSecret,"SharedSecret")
                            }
                        },
                        AllowedScopes = new List<string>
                        {
                            this.entityStore.UiWebHookScope.Name
                        },
                        AllowedGrantTypes = GrantTypes.ClientCredentials
                    };

                    // The Duende client and its extended row are added together, matching the
                    // pairing the backfill passes maintain.
                    this.allConfigurationDbContext.Clients.Add(domainClient.ToDuendeEntity());
                    this.allConfigurationDbContext.ExtendedClients.Add(domainClient.ToExtendedClient(normalizer));
                }
            }

            // The entry is written even when every webhook stays disabled, which stops this branch
            // from running again later.
            this.allConfigurationDbContext.ConfigurationEntries.Add(new ConfigurationEntry
            {
                Key = "webhooks",
                Value = JsonSerializer.Serialize(webhookConfiguration)
            });
        }
    }

    private void CheckForWebhookScopeAndResource()
    {
        // Only the presence of the webhook scope on some API resource is checked. The scope row is
        // added only if no scope with its name exists yet.
        if (!this.allConfigurationDbContext.ApiResources.Any(x => x.Scopes.Any(y => y.Scope == this.entityStore.UiWebHookScope.Name)))
        {
            this.AddApiScopeIfMissing(this.entityStore.UiWebHookScope.ToDuendeEntity());
            this.allConfigurationDbContext.ApiResources.Add(this.entityStore.UiWebhookResource.ToDuendeEntity());
            this.allConfigurationDbContext.ExtendedApiResources.Add(this.entityStore.UiWebhookResource.ToExtendedApiResource(normalizer));
        }
    }

    /// <summary>
    /// Scopes are matched by name only, so an existing scope with that name is kept as it is.
    /// </summary>
    private void AddApiScopeIfMissing(ApiScope apiScope)
    {
        if (!this.allConfigurationDbContext.ApiScopes.Any(x => x.Name == apiScope.Name))
        {
            this.allConfigurationDbContext.ApiScopes.Add(apiScope);
        }
    }

    private void CheckForAdminUiResourcesAndCorrectValues()
    {
        // As with the webhook scope, this checks whether any API resource lists the admin scope,
        // not whether the admin resource itself exists.
        if (!this.allConfigurationDbContext.ApiResources.Any(apiResource => apiResource.Scopes.Any(resourceScope => resourceScope.Scope == this.entityStore.AdminApiScope.Name)))
        {
            // Both the full and the read-only admin scope are ensured along with the resource.
            this.AddApiScopeIfMissing(this.entityStore.AdminApiScope.ToDuendeEntity());
            this.AddApiScopeIfMissing(this.entityStore.AdminApiReadOnlyScope.ToDuendeEntity());
            this.allConfigurationDbContext.ApiResources.Add(this.entityStore.AdminApiResource.ToDuendeEntity());
            this.allConfigurationDbContext.ExtendedApiResources.Add(this.entityStore.AdminApiResource.ToExtendedApiResource(this.normalizer));
        }
        else
        {
            // UserClaims is included so that the "role" and "name" checks below see the stored
            // claims, and additions are tracked on the loaded scope.
            var apiScope = this.allConfigurationDbContext.ApiScopes.Include(apiScope => apiScope.UserClaims).FirstOrDefault(apiScope => apiScope.Name == this.entityStore.AdminApiScope.Name);

            // If the admin scope row itself is absent, apiScope is null and no claims are added.
            // Each claim type is added at most once.
            if (apiScope is not null && apiScope.UserClaims.All(uc => uc.Type != "role"))
            {
                apiScope.UserClaims.Add(new ApiScopeClaim
                {
                    Type = "role"
                });
            }

            if (apiScope is not null && apiScope.UserClaims.All(uc => uc.Type != "name"))
            {
                apiScope.UserClaims.Add(new ApiScopeClaim
                {
                    Type = "name"
                });
            }
        }

        // The admin UI identity resource is matched by name, and its extended row is added only
        // together with a new resource.
        if (!this.allConfigurationDbContext.IdentityResources.Any(x => x.Name == this.entityStore.AdminUiResource.Name))
        {
            this.allConfigurationDbContext.IdentityResources.Add(this.entityStore.AdminUiResource.ToDuendeEntity());
            this.allConfigurationDbContext.ExtendedIdentityResources.Add(this.entityStore.AdminUiResource.ToExtendedIdentityResource(normalizer));
        }
    }

    private void BuildExtendedIdentityResources()
    {
        // Existing extended rows are loaded into memory so that each identity resource can be
        // compared to them by name.
        List<ExtendedIdentityResource> existingExtendedIdentityResources = this.allConfigurationDbContext.ExtendedIdentityResources.ToList();

        // ToList runs the query first, so the filter and projection run in memory. The sequence
        // stays lazy until AddRange enumerates it.
        IEnumerable<ExtendedIdentityResource> newExtendedIdentityResources = this.allConfigurationDbContext.IdentityResources
            .ToList()
            .Where(existingIdentityResource =>
                existingExtendedIdentityResources.All(extendedIdentityResource =>
                    existingIdentityResource.Name != extendedIdentityResource.IdentityResourceName))
            .Select((resource) =>
            {
                // Each new row keeps the resource name and its normalized form from the injected
                // normalizer.
                return new ExtendedIdentityResource
                {
                    IdentityResourceName = resource.Name,
                    NormalizedName = this.normalizer.NormalizeName(resource.Name)
                };
            });

        this.allConfigurationDbContext.ExtendedIdentityResources.AddRange(newExtendedIdentityResources);
    }

    private void BuildExtendedResources()
    {
        List<ExtendedApiResource> existingExtendedApiResources = this.allConfigurationDbContext.ExtendedApiResources.ToList();

        // Matching is by resource name, so a resource whose name already has an extended row is
        // skipped.
        List<ExtendedApiResource> newExtendedApiResources = this.allConfigurationDbContext.ApiResources
            .ToList()
            .Where(existingApiResource =>
                existingExtendedApiResources.All(extendedApiResource =>
                    existingApiResource.Name != extendedApiResource.ApiResourceName))
            .Select((resource) =>
            {
                return new ExtendedApiResource
                {
                    ApiResourceName = resource.Name,
                    NormalizedName = this.normalizer.NormalizeName(resource.Name)
                };
            })
            .ToList();

        this.allConfigurationDbContext.ExtendedApiResources.AddRange(newExtendedApiResources);
    }

    private void BuildExtendedClients()
    {
        List<ExtendedClient> extendedClients = this.allConfigurationDbContext.ExtendedClients.ToList();
        List<Client> clients = this.allConfigurationDbContext.Clients.ToList();
        List<ExtendedClient> newExtendedClients = new List<ExtendedClient>();

        // Clients are paired with extended rows by ClientId. Only clients without a matching row
        // get one.
        foreach (Client newClient in clients.Where(existingClient => extendedClients.All(extendedClient => existingClient.ClientId != extendedClient.ClientId)).ToList())
        {
            ExtendedClient newExtendedClient = new ExtendedClient
            {
                ClientId = newClient.ClientId,
                Description = newClient.Description,
                NormalizedClientId = this.normalizer.NormalizeName(newClient.ClientId),
                NormalizedClientName = this.normalizer.NormalizeName(newClient.ClientName)
            };
            // Only "saml2p" and "wsfed" map to a client type. Any other protocol leaves ClientType
            // at its default value.
            switch (newClient.ProtocolType)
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

    private void BootstrapAdminUiClient()
    {

        // Collections are included because the repair step compares and adds redirect URIs, logout
        // URIs, CORS origins and secrets, and reads grant types to decide whether the client is
        // outdated.
        Client existingClient = this.allConfigurationDbContext.Clients
            .Include(x => x.RedirectUris)
            .Include(x => x.PostLogoutRedirectUris)
            .Include(x => x.AllowedCorsOrigins)
            .Include(x => x.AllowedGrantTypes)
            .Include(x => x.ClientSecrets)
            .FirstOrDefault(x => x.ClientId == this.entityStore.AdminUiClient.ClientId);
        // The extended row may be absent. The repair step only removes it when it was found.
        ExtendedClient extendedClient = this.allConfigurationDbContext.ExtendedClients.FirstOrDefault(x => x.ClientId == this.entityStore.AdminUiClient.ClientId);

        // A missing client is created from the entity store together with its extended row. An
        // existing one is repaired in place or rebuilt.
        if (existingClient == null)
        {
            this.allConfigurationDbContext.Clients.Add(this.entityStore.AdminUiClient.ToDuendeEntity());
            this.allConfigurationDbContext.ExtendedClients.Add(this.entityStore.AdminUiClient.ToExtendedClient(normalizer));
        }
        else
        {
            this.BootstrapExistingAdminUiExtendedClient(existingClient, extendedClient);
        }
    }

    private void BootstrapExistingAdminUiExtendedClient(Client existingClient, ExtendedClient extendedClient)
    {
        // A secret is added only when no stored secret matches the SharedSecret hash of the
        // configured value. It replaces the older shared secrets, so only one is valid at once.
        if (IsUnknownClientSecret(existingClient, adminUiConfiguration.AdminUIClientSecret))
        {
            const string hashType = "SharedSecret";
            // All SharedSecret entries are removed first, while secrets of other types are kept.
            existingClient.ClientSecrets.RemoveAll(x => x.Type == hashType);
            existingClient.ClientSecrets.Add(new ClientSecret
            {
                Value = DomainMappers.HashSecret(this.adminUiConfiguration.AdminUIClientSecret, hashType),
                Type = hashType
            });
        }

        // An outdated client is removed and replaced by a fresh one built from the entity store.
        // The extended row is replaced as well.
        if (IsOutdatedClientConfiguration(existingClient))
        {
            this.allConfigurationDbContext.Clients.Remove(existingClient);
            if (extendedClient != null)
            {
                this.allConfigurationDbContext.ExtendedClients.Remove(extendedClient);
            }

            // The old primary key is copied onto the rebuilt entity, so the replacement takes the
            // same id as the removed row.
            var existingClientId = existingClient.Id;
            existingClient = this.entityStore.AdminUiClient.ToDuendeEntity();
            existingClient.Id = existingClientId;


            this.allConfigurationDbContext.Clients.Add(existingClient);
            this.allConfigurationDbContext.ExtendedClients.Add(this.entityStore.AdminUiClient.ToExtendedClient(normalizer));
        }

        // Configured redirect URIs are merged in by exact string match. Stored URIs not in the
        // configuration are kept, and none are added twice.
        List<string> redirectUris = this.entityStore.AdminUiClient.RedirectUris.Where(x => existingClient.RedirectUris.All(y => x != y.RedirectUri)).ToList();
        foreach (var redirectUri in redirectUris)
        {
            existingClient.RedirectUris.Add(new ClientRedirectUri { RedirectUri = redirectUri });
        }

        // Post-logout URIs follow the same merge: only configured values that are missing get
        // added.
        foreach (var postLogoutRedirectUri in this.entityStore.AdminUiClient.PostLogoutRedirectUris.Where(x => existingClient.PostLogoutRedirectUris.All(y => x != y.PostLogoutRedirectUri)).ToList())
        {
            existingClient.PostLogoutRedirectUris.Add(new ClientPostLogoutRedirectUri { PostLogoutRedirectUri = postLogoutRedirectUri });
        }

        // CORS origins follow the same merge, matched on the stored Origin value.
        foreach (var allowedCorsOrigin in this.entityStore.AdminUiClient.AllowedCorsOrigins.Where(x => existingClient.AllowedCorsOrigins.All(y => x != y.Origin)).ToList())
        {
            existingClient.AllowedCorsOrigins.Add(new ClientCorsOrigin { Origin = allowedCorsOrigin });
        }

        // Set on every run, so the admin UI client is flagged as non-editable even after a manual
        // change.
        existingClient.NonEditable = true;

        ApiResource apiResource = this.allConfigurationDbContext.ApiResources
            .Include(x => x.Secrets)
            .FirstOrDefault(x => x.Name == this.entityStore.AdminApiResource.Name);

        // Without the admin API resource, the method stops here. The tracked changes made above to
        // the loaded client still remain on the context.
        if (apiResource == null)
        {
            return;
        }

        existingClient.AccessTokenType = (int)this.entityStore.AdminUiClient.AccessTokenType;
        // The resource's secrets are replaced wholesale by the configured API secrets, not merged
        // with the stored ones.
        apiResource.Secrets = this.entityStore.AdminApiResource.ApiSecrets.Select(x => x.ToDuendeApiSecret()).ToList();

        // Both entities are marked for update explicitly after the token type and secret changes.
        this.allConfigurationDbContext.Clients.Update(existingClient);
        this.allConfigurationDbContext.ApiResources.Update(apiResource);
    }

    private void InitializeBootstrapConfiguration()
    {
        // Settings are read from the entry with key "bootstrapconfig". A missing entry or an empty
        // value falls back to a default BootstrapConfiguration.
        ConfigurationEntry bootstrapConfigEntity = this.allConfigurationDbContext
            .ConfigurationEntries
            .FirstOrDefault(configurationEntry => configurationEntry.Key == "bootstrapconfig");

        bootstrapConfiguration = !string.IsNullOrEmpty(bootstrapConfigEntity?.Value)
            ? JsonSerializer.Deserialize<BootstrapConfiguration>(bootstrapConfigEntity.Value)
            : new BootstrapConfiguration();
    }

    /// <summary>
    /// A client counts as outdated when any of four conditions holds: no "authorization_code"
    /// grant, PKCE not required, offline access off, or no client secret required. For example, a
    /// client with only a client_credentials grant is outdated.
    /// </summary>
    public static bool IsOutdatedClientConfiguration(Client existingClient)
    {
        return existingClient.AllowedGrantTypes.All(x => x.GrantType != "authorization_code") || !existingClient.RequirePkce || !existingClient.AllowOfflineAccess || !existingClient.RequireClientSecret;
    }

    /// <summary>
    /// Hashes the configured secret with the SharedSecret scheme and compares it with each stored
    /// value. All returns true on an empty secret list, so a client with no secrets counts as
    /// unknown and gets one added.
    /// </summary>
    public static bool IsUnknownClientSecret(Client existingClient, string adminUiClientSecret)
    {
        return existingClient.ClientSecrets.All(x => x.Value != DomainMappers.HashSecret(adminUiClientSecret, "SharedSecret"));
    }
}

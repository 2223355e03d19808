/*
 * Seeds and repairs the identity-server configuration store that the admin UI relies on, working
 * through one DuendeAllConfigurationDbContext. Initialize is the single entry point and the order
 * of its steps matters. It first backfills extended rows for clients, API resources and identity
 * resources that lack one. It then makes sure the admin API, admin UI identity, MCP and webhook
 * resources and scopes exist, creates or refreshes the admin UI client, and adds the policy
 * configuration entry. The expected entities come from a DuendeBootstrapEntityStore built from the
 * admin UI configuration, and every Duende row is paired with an extended row that holds a
 * normalized name. All changes are staged on the context through Add, Update or Remove, and no
 * method here saves it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Identity;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Duende.IdentityServer.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Bootstrap.IdentityServerDuende;

public class DuendeAdminUiBootstrap : BaseConfigurationBootstrap, IAdminUiBootstrap
{
    private readonly DuendeAllConfigurationDbContext allConfigurationDbContext;
    private readonly ILookupNormalizer normalizer;
    /// <summary>
    /// Supplies every expected scope, resource, client and configuration entry. It is built once
    /// per instance from the same configuration that is handed to the base class.
    /// </summary>
    private readonly DuendeBootstrapEntityStore entityStore;

    public DuendeAdminUiBootstrap(DuendeAllConfigurationDbContext allConfigurationDbContext, ILookupNormalizer normalizer, IAdminUIConfiguration adminUiConfiguration)
        : base(adminUiConfiguration)
    {
        this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
        this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        entityStore = new DuendeBootstrapEntityStore(adminUiConfiguration);
    }
    public async Task Initialize()
    {
        //Build and add extended items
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

        // These checks query the database, so they see saved rows only and not rows added earlier
        // in this same run.
        await CheckForAdminUiResourcesAndCorrectValues();
        CheckForWebhookScopeAndResource();
        CheckIfWebhookConfigInDatabase();

        // The client refresh runs after the resource checks because it looks up the admin API
        // resource by name.
        BootstrapAdminUiClient();

        // The policy entry is added only when no entry with its key exists, so an edited stored
        // value is kept.
        if (!allConfigurationDbContext.ConfigurationEntries.Any(x => x.Key == entityStore.PolicyConfig.Key))
        {
            await allConfigurationDbContext.ConfigurationEntries.AddAsync(entityStore.PolicyConfig);
        }
    }

    private void CheckIfWebhookConfigInDatabase()
    {
        // The whole webhook block depends on the "webhooks" entry being absent. Once that entry
        // exists, the webhook client is not checked again.
        if (!allConfigurationDbContext.ConfigurationEntries.Any(x => x.Key == "webhooks"))
        {
            var webhookConfig = CreateWebhookConfiguration();

            allConfigurationDbContext.ConfigurationEntries.Add(new ConfigurationEntry
            {
                Key = "webhooks",
                Value = JsonSerializer.Serialize(webhookConfig)
            });

            // The console client is created only when no client already uses the configured
            // ClientId. When it is created, it gets both its Duende row and its extended row.
            if (!allConfigurationDbContext.Clients.Any(client => client.ClientId == webhookConfig.ClientId))
            {
                var client = new DuendeClient
                {
                    ClientType = GenericClientType.Console,
                    ClientId = webhookConfig.ClientId,
                    ClientName = webhookConfig.ClientId,
                    ClientSecrets = new List<GalviZa.Manager.BusinessLogic.Entities.Services.Secret>
                    {
                        new()
                        {
                            // This type string must match the one passed to HashSecret, the same
                            // pair used for the admin UI client secret.
                            Type = "SharedSecret",
                            Value = DomainMappers.HashSecret(webhookConfig.ClientSecret,"SharedSecret")
                        }
                    },
                    AllowedScopes = new() {  entityStore.UiWebHookScope.Name },
                    AllowedGrantTypes = GrantTypes.ClientCredentials
                };

                allConfigurationDbContext.Clients.Add(client.ToDuendeEntity());
                allConfigurationDbContext.ExtendedClients.Add(client.ToExtendedClient(normalizer));
            }
        }
    }
    private void CheckForWebhookScopeAndResource()
    {
        // This checks only for an API resource that carries the webhook scope. The scope row is
        // added only if no scope with its name exists yet.
        if (!allConfigurationDbContext.ApiResources.Any(x => x.Scopes.Any(y => y.Scope == entityStore.UiWebHookScope.Name)))
        {
            // The scope row is added before the resource that lists it, and the resource is added
            // together with its extended row.
            AddApiScopeIfMissing(entityStore.UiWebHookScope.ToDuendeEntity());
            allConfigurationDbContext.ApiResources.Add(entityStore.UiWebhookResource.ToDuendeEntity());
            allConfigurationDbContext.ExtendedApiResources.Add(entityStore.UiWebhookResource.ToExtendedApiResource(normalizer));
        }
    }

    private void AddApiScopeIfMissing(ApiScope apiScope)
    {
        // This runs as a database query, so it sees saved scopes only and not ones added earlier
        // in this run.
        if (!allConfigurationDbContext.ApiScopes.Any(x => x.Name == apiScope.Name))
        {
            allConfigurationDbContext.ApiScopes.Add(apiScope);
        }
    }

    private async Task CheckForAdminUiResourcesAndCorrectValues()
    {
        ApiScope? existingApiScopeAdminApi;
        // The existing admin API scope is found by a resource that lists it. Each scope row is
        // added only if no scope with its name exists yet.
        if (!allConfigurationDbContext.ApiResources.Any(apiResource => apiResource.Scopes.Any(resourceScope => resourceScope.Scope == entityStore.AdminApiScope.Name)))
        {
            AddApiScopeIfMissing(entityStore.AdminApiScope.ToDuendeEntity());
            AddApiScopeIfMissing(entityStore.AdminApiReadOnlyScope.ToDuendeEntity());
            allConfigurationDbContext.ApiResources.Add(entityStore.AdminApiResource.ToDuendeEntity());
            allConfigurationDbContext.ExtendedApiResources.Add(entityStore.AdminApiResource.ToExtendedApiResource(normalizer));
        }
        else
        {
            // The admin API resource already exists here, so the scope is only topped up with the
            // "role" and "name" user claims. Include loads the stored claim rows so that the All
            // checks compare against them. If the scope row itself is missing, nothing is added.
            existingApiScopeAdminApi =
                allConfigurationDbContext.ApiScopes
                    .Include(apiScope => apiScope.UserClaims)
                    .FirstOrDefault(apiScope => apiScope.Name == entityStore.AdminApiScope.Name);

            if (existingApiScopeAdminApi != null &&
                existingApiScopeAdminApi.UserClaims.All(uc => uc.Type != "role"))
            {
                // Each claim is added independently. A scope that already holds only "role" gets
                // just "name".
                existingApiScopeAdminApi.UserClaims.Add(new ApiScopeClaim() { Type = "role" });
            }

            if (existingApiScopeAdminApi != null &&
                existingApiScopeAdminApi.UserClaims.All(uc => uc.Type != "name"))
            {
                existingApiScopeAdminApi.UserClaims.Add(new ApiScopeClaim() { Type = "name" });
            }
        }

        // The admin UI identity resource is matched by name, and when it is missing it is added
        // with its extended row.
        if (!allConfigurationDbContext.IdentityResources.Any(x => x.Name == entityStore.AdminUiResource.Name))
        {
            allConfigurationDbContext.IdentityResources.Add(entityStore.AdminUiResource.ToDuendeEntity());
            allConfigurationDbContext.ExtendedIdentityResources.Add(
                entityStore.AdminUiResource.ToExtendedIdentityResource(normalizer));
        }

        // Each MCP scope is added when missing. The MCP resource is added when no resource lists
        // AccessMcpScope.
        //Add all MCP related app resources and scopes
        AddApiScopeIfMissing(entityStore.AccessMcpScope.ToDuendeEntity());
        AddApiScopeIfMissing(entityStore.UsersReadMcpScope.ToDuendeEntity());
        AddApiScopeIfMissing(entityStore.UsersWriteMcpScope.ToDuendeEntity());
        AddApiScopeIfMissing(entityStore.UsersDeleteMcpScope.ToDuendeEntity());
        AddApiScopeIfMissing(entityStore.IdpReadMcpScope.ToDuendeEntity());
        AddApiScopeIfMissing(entityStore.IdpWriteMcpScope.ToDuendeEntity());
        AddApiScopeIfMissing(entityStore.IdpDeleteMcpScope.ToDuendeEntity());
        AddApiScopeIfMissing(entityStore.AuditsMcpScope.ToDuendeEntity());

        if (!allConfigurationDbContext.ApiResources.Any(apiResource => apiResource.Scopes.Any(resourceScope => resourceScope.Scope == entityStore.AccessMcpScope.Name)))
        {
            allConfigurationDbContext.ApiResources.Add(entityStore.AdminMcpResource.ToDuendeEntity());
            allConfigurationDbContext.ExtendedApiResources.Add(entityStore.AdminMcpResource.ToExtendedApiResource(normalizer));
        }

        // The MCP resource is expected to be named UIUrl followed directly by RoutePath, with no
        // separator added. If no resource has that name, the saved resource that lists
        // AccessMcpScope is renamed to it.
        if (!allConfigurationDbContext.ApiResources.Any(apiResource => apiResource.Name == adminUiConfiguration.UIUrl + adminUiConfiguration.McpOptions.RoutePath))
        {
            var mcpResource =
                allConfigurationDbContext.ApiResources
                    .FirstOrDefault(apiResource => apiResource.Scopes.Any(resourceScope => resourceScope.Scope == entityStore.AccessMcpScope.Name));

            if (mcpResource != null)
            {
                // The extended row is looked up by the old name before the rename below. If none
                // matches, a new row flagged Reserved is created and then given the new name.
                ExtendedApiResource extendedApiResource =
                    await allConfigurationDbContext.ExtendedApiResources.FirstOrDefaultAsync(x => x.ApiResourceName == mcpResource.Name)
                    ?? new ExtendedApiResource { Reserved = true };

                mcpResource.Name = adminUiConfiguration.UIUrl + adminUiConfiguration.McpOptions.RoutePath;

                allConfigurationDbContext.ApiResources.Update(mcpResource);

                extendedApiResource.ApiResourceName = mcpResource.Name;
                // The normalized name is recomputed so that it keeps matching the renamed
                // resource.
                extendedApiResource.NormalizedName = normalizer.NormalizeName(mcpResource.Name);

                allConfigurationDbContext.ExtendedApiResources.Update(extendedApiResource);
            }
        }
    }

    private void BuildExtendedIdentityResources()
    {
        // Both sets are read into memory, and an identity resource counts as paired when some
        // extended row has the same name.
        List<ExtendedIdentityResource> existingExtendedIdentityResources = allConfigurationDbContext.ExtendedIdentityResources.ToList();

        // This sequence stays lazy and is enumerated only when AddRange consumes it.
        IEnumerable<ExtendedIdentityResource> extendedResources = allConfigurationDbContext.IdentityResources
            .ToList()
            .Where(existingIdentityResource => existingExtendedIdentityResources.All(extendedIdentityResource =>
                existingIdentityResource.Name != extendedIdentityResource.IdentityResourceName))
            .Select(resource => new ExtendedIdentityResource
            {
                IdentityResourceName = resource.Name,
                NormalizedName = normalizer.NormalizeName(resource.Name)
            });

        allConfigurationDbContext.ExtendedIdentityResources.AddRange(extendedResources);
    }

    private void BuildExtendedResources()
    {
        List<ExtendedApiResource> existingExtendedApiResources = allConfigurationDbContext.ExtendedApiResources.ToList();

        // This pairs rows by name in the same way as the identity resource pass. Resources that
        // already have an extended row are skipped, so rerunning adds no duplicates.
        List<ExtendedApiResource> extendedResources = allConfigurationDbContext.ApiResources
            .ToList()
            .Where(existingApiResource => existingExtendedApiResources.All(extendedApiResource =>
                existingApiResource.Name != extendedApiResource.ApiResourceName))
            .Select(resource => new ExtendedApiResource
            {
                ApiResourceName = resource.Name,
                NormalizedName = normalizer.NormalizeName(resource.Name)
            }).ToList();

        allConfigurationDbContext.ExtendedApiResources.AddRange(extendedResources);
    }

    private void BuildExtendedClients()
    {
        var extendedClients = allConfigurationDbContext.ExtendedClients.ToList();
        List<ExtendedClient> extendedClientsStore = new();

        var clients = allConfigurationDbContext.Clients.ToList();

        // Clients are paired with extended rows by ClientId, and only unpaired clients get a new
        // extended row.
        foreach (Client existingClient in clients
                     .Where(existingClient => extendedClients.All(extendedClient =>
                         existingClient.ClientId != extendedClient.ClientId)).ToList())
        {
            var extendedClient = new ExtendedClient
            {
                ClientId = existingClient.ClientId,
                Description = existingClient.Description,
                NormalizedClientId = normalizer.NormalizeName(existingClient.ClientId),
                NormalizedClientName = normalizer.NormalizeName(existingClient.ClientName)
            };
            // saml2p maps to Saml and wsfed maps to Wsfed. Any other protocol leaves ClientType at
            // whatever value a new ExtendedClient starts with.
            switch (existingClient.ProtocolType)
            {
                case "saml2p":
                    extendedClient.ClientType = GenericClientType.Saml;
                    break;
                case "wsfed":
                    extendedClient.ClientType = GenericClientType.Wsfed;
                    break;
            }
            extendedClientsStore.Add(extendedClient);
        }

        allConfigurationDbContext.ExtendedClients.AddRange(extendedClientsStore);
    }

    private void BootstrapAdminUiClient()
    {
        // The collections are included because the refresh below reads and edits them.
        Client? client = allConfigurationDbContext.Clients
            .Include(x => x.RedirectUris)
            .Include(x => x.PostLogoutRedirectUris)
            .Include(x => x.AllowedCorsOrigins)
            .Include(x => x.AllowedGrantTypes)
            .Include(x => x.ClientSecrets)
            .Include(x => x.AllowedScopes)
            .FirstOrDefault(x => x.ClientId == entityStore.AdminUiClient.ClientId);

        // The extended row is fetched separately and may be null even when the client exists.
        ExtendedClient? extendedClient = allConfigurationDbContext.ExtendedClients.FirstOrDefault(x => x.ClientId == entityStore.AdminUiClient.ClientId);

        if (client == null)
        {
            // A missing client is created from the entity store together with its extended row,
            // and no refresh is needed.
            allConfigurationDbContext.Clients.Add(entityStore.AdminUiClient.ToDuendeEntity());
            allConfigurationDbContext.ExtendedClients.Add(entityStore.AdminUiClient.ToExtendedClient(normalizer));
            return;
        }

        BootstrapExistingAdminUiExtendedClient(client, extendedClient);
    }

    private void BootstrapExistingAdminUiExtendedClient(Client existingClient, ExtendedClient? extendedClient)
    {
        // A new hash replaces the stored shared secrets only when none of them matches, so a
        // changed configured secret stops the old one, and unchanged settings never add a
        // duplicate.
        if (IsUnknownClientSecret(existingClient, adminUiConfiguration.AdminUIClientSecret))
        {
            existingClient.ClientSecrets.RemoveAll(x => x.Type == "SharedSecret");
            existingClient.ClientSecrets.Add(
                new ClientSecret
                {
                    Value = DomainMappers.HashSecret(adminUiConfiguration.AdminUIClientSecret, "SharedSecret"),
                    Type = "SharedSecret"
                }
            );
        }

        // An outdated client is removed and rebuilt from the entity store, and this happens after
        // the secret step. The rebuilt entity takes its secrets from the store, so the secret
        // edits made just above apply only to the kept client.
        if (IsOutdatedClientConfiguration(existingClient))
        {
            allConfigurationDbContext.Clients.Remove(existingClient);
            if (extendedClient != null)
            {
                allConfigurationDbContext.ExtendedClients.Remove(extendedClient);
            }

            // The old Id is copied so that the replacement row keeps the same key.
            int id = existingClient.Id;
            existingClient = entityStore.AdminUiClient.ToDuendeEntity();
            existingClient.Id = id;

            allConfigurationDbContext.Clients.Add(existingClient);
            // A fresh extended row is added even when none existed before.
            allConfigurationDbContext.ExtendedClients.Add(entityStore.AdminUiClient.ToExtendedClient(normalizer));
        }

        // Redirect URIs, post-logout URIs and CORS origins from the store are only added when
        // missing. Values already stored that the store does not list are left in place.
        foreach (var redirectUri in entityStore.AdminUiClient.RedirectUris.Where(x =>
                     existingClient.RedirectUris.All(y => x != y.RedirectUri)).ToList())
        {
            existingClient.RedirectUris.Add(new ClientRedirectUri
            {
                RedirectUri = redirectUri
            });
        }

        foreach (var postLogoutRedirectUri in entityStore.AdminUiClient.PostLogoutRedirectUris.Where(x =>
                     existingClient.PostLogoutRedirectUris.All(y => x != y.PostLogoutRedirectUri)).ToList())
        {
            existingClient.PostLogoutRedirectUris.Add(new ClientPostLogoutRedirectUri
            {
                PostLogoutRedirectUri = postLogoutRedirectUri
            });
        }

        foreach (var allowedCorsOrigin in entityStore.AdminUiClient.AllowedCorsOrigins.Where(x =>
                     existingClient.AllowedCorsOrigins.All(y => x != y.Origin)).ToList())
        {
            existingClient.AllowedCorsOrigins.Add(new ClientCorsOrigin
            {
                Origin = allowedCorsOrigin
            });
        }

        existingClient.NonEditable = true;

        var existingApiResourceAdminApi = allConfigurationDbContext.ApiResources
            .Include(x => x.Secrets)
            .FirstOrDefault(x => x.Name == entityStore.AdminApiResource.Name);

        // Without an admin API resource of that name the method stops here. The access token type,
        // the API secrets and the explicit Update calls are then skipped.
        if (existingApiResourceAdminApi == null) return;

        existingClient.AccessTokenType = (int)entityStore.AdminUiClient.AccessTokenType;

        // The resource's secrets are replaced as a whole by the store's list rather than merged
        // with the stored ones.
        existingApiResourceAdminApi.Secrets = entityStore.AdminApiResource.ApiSecrets.Select(x => x.ToDuendeApiSecret()).ToList();

        allConfigurationDbContext.Clients.Update(existingClient);
        allConfigurationDbContext.ApiResources.Update(existingApiResourceAdminApi);
    }

    /// <summary>
    /// A client counts as outdated when any one of these holds: it has no authorization_code grant,
    /// PKCE is not required, offline access is off, or no client secret is required. A client with
    /// only client_credentials is therefore outdated, and so is a client with an empty grant list,
    /// because All is true on an empty list.
    /// </summary>
    public static bool IsOutdatedClientConfiguration(Client existingClient)
    {
        return existingClient.AllowedGrantTypes.All(x => x.GrantType != "authorization_code") ||
               existingClient.RequirePkce == false ||
               existingClient.AllowOfflineAccess == false ||
               existingClient.RequireClientSecret == false;
    }

    /// <summary>
    /// The configured secret is hashed and compared with every stored secret value, of any type.
    /// The result is true when none matches, including when there are no secrets. A match is only
    /// possible if HashSecret gives the same output for the same input.
    /// </summary>
    public static bool IsUnknownClientSecret(Client existingClient, string adminUiClientSecret)
    {
        return existingClient.ClientSecrets.All(x => x.Value !=
                                                     DomainMappers.HashSecret(adminUiClientSecret,
                                                         "SharedSecret"));
    }
}

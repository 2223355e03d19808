/*
 * Seeds and repairs the IdentityServer configuration store so the admin UI can run against it.
 * Initialize first backfills missing extended rows for clients, API resources and identity
 * resources. It then makes sure the admin API, admin UI, webhook and MCP scopes and resources
 * exist, writes the webhook configuration and its machine client, and creates or corrects the
 * admin UI client. Every step adds or changes entities on the one shared context and none of them
 * saves it, so all changes stay pending until the caller saves. Existence checks query the
 * database, so they only see rows saved before this run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Client = Duende.IdentityServer.EntityFramework.Entities.Client;

namespace GalviZa.Manager.BusinessLogic.Bootstrap.IdentityServerDuende
{
    /// <summary>
    /// Implements the admin UI bootstrap contract for Duende IdentityServer. The base class
    /// supplies adminUiConfiguration, which is read below for the UI URL, the MCP route and the
    /// admin client secret.
    /// </summary>
    public class DuendeAdminUiBootstrap : BaseConfigurationBootstrap, IAdminUiBootstrap
    {
        /// <summary>
        /// Single context shared by every step; both Duende entities and their extended companion
        /// rows are added or updated through it.
        /// </summary>
        private readonly DuendeAllConfigurationDbContext allConfigurationDbContext;
        /// <summary>
        /// Fills the Normalized* columns of extended rows, so names written here match lookups that
        /// normalise the same way.
        /// </summary>
        private readonly ILookupNormalizer normalizer;
        /// <summary>
        /// Built from the admin UI configuration; supplies the expected scopes, resources, clients
        /// and the policy entry that each step compares with the database.
        /// </summary>
        private readonly DuendeBootstrapEntityStore entityStore;

        public DuendeAdminUiBootstrap(
            DuendeAllConfigurationDbContext allConfigurationDbContext,
            ILookupNormalizer normalizer,
            IAdminUIConfiguration adminUiConfiguration) : base(adminUiConfiguration)
        {
            // Null arguments fail fast here instead of at the first query inside Initialize.
            this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
            this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
            entityStore = new DuendeBootstrapEntityStore(adminUiConfiguration);
        }
        
        /// <summary>
        /// Runs the steps in a fixed order and awaits the two async steps so they finish before the
        /// next begins. Each backfill runs only when the extended table has fewer rows than its
        /// base table. For example, 5 clients against 4 extended clients triggers
        /// BuildExtendedClients, while 5 against 5 skips it even if the names differ.
        /// </summary>
        public async Task Initialize()
        {
            if (allConfigurationDbContext.ExtendedClients.Count() < allConfigurationDbContext.Clients.Count())
            {
                BuildExtendedClients();
            }
            if (allConfigurationDbContext.ExtendedApiResources.Count() < allConfigurationDbContext.ApiResources.Count())
            {
                BuildExtendedResources();
            }

            if (allConfigurationDbContext.ExtendedIdentityResources.Count() <
                allConfigurationDbContext.IdentityResources.Count())
            {
                BuildExtendedIdentityResources();
            }
            
            await CheckForAdminUiResourcesAndCorrectValues();
            CheckForWebhookScopeAndResource();
            CheckIfWebhookConfigInDatabase();
            BootstrapAdminUiClient();
            // The policy entry is added only when no entry with its key exists, so an edited
            // policy is never overwritten.
            if(!allConfigurationDbContext.ConfigurationEntries.Any(x=> x.Key == entityStore.PolicyConfig.Key))
            {
                await allConfigurationDbContext.ConfigurationEntries.AddAsync(entityStore.PolicyConfig);
            }
        }

        /// <summary>
        /// Writes the webhook configuration as JSON under the "webhooks" key only when that key is
        /// absent. The machine client that goes with it is created in the same branch, so it is
        /// never created once the entry exists.
        /// </summary>
        private void CheckIfWebhookConfigInDatabase()
        {
            if (!allConfigurationDbContext.ConfigurationEntries.Any(x=> x.Key == "webhooks"))
            {
                var webhookConfig = CreateWebhookConfiguration();

                allConfigurationDbContext.ConfigurationEntries.Add(new ConfigurationEntry()
                {
                    Key = "webhooks",
                    Value = JsonSerializer.Serialize(webhookConfig)
                });

                // An existing client with the webhook client id is left untouched, including its
                // secrets.
                if (!allConfigurationDbContext.Clients.Any(client => client.ClientId == webhookConfig.ClientId))
                {
                    // A client-credentials client limited to the webhook scope. Its secret is
                    // hashed with the "SharedSecret" type, the same scheme IsUnknownClientSecret
                    // compares against.
                    var c = new DuendeClient()
                    {
                        ClientType = GenericClientType.Machine,
                        ClientId = webhookConfig.ClientId,
                        ClientName = webhookConfig.ClientId,
                        ClientSecrets = new List<Secret>()
                        {
                            new() {Type = "SharedSecret", Value = DomainMappers.HashSecret(webhookConfig.ClientSecret, "SharedSecret")}
                        },
                        AllowedScopes = new List<string>{ entityStore.UiWebHookScope.Name },
                        AllowedGrantTypes = GrantTypes.ClientCredentials
                    };
                    
                    // Duende client and extended row are added together so the pair stays
                    // consistent.
                    allConfigurationDbContext.Clients.Add(c.ToDuendeEntity());
                    allConfigurationDbContext.ExtendedClients.Add(c.ToExtendedClient(normalizer));
                }
            }
        }

        private void CheckForWebhookScopeAndResource()
        {
            // Presence is judged by an API resource that lists the webhook scope. The scope row is
            // added only if no scope with its name exists yet.
            if (!allConfigurationDbContext.ApiResources.Any(x =>
                    x.Scopes.Any(y => y.Scope == entityStore.UiWebHookScope.Name)))
            {
                // The scope is added before the resource that lists it; if a scope with that name
                // is already stored, only the resource and its extended row are added.
                AddApiScopeIfMissing(entityStore.UiWebHookScope.ToDuendeEntity());
                allConfigurationDbContext.ApiResources.Add(entityStore.UiWebhookResource.ToDuendeEntity());
                allConfigurationDbContext.ExtendedApiResources.Add(entityStore.UiWebhookResource.ToExtendedApiResource(normalizer));
            }
        }

        /// <summary>
        /// Matches scopes by name only, so a stored scope with different claims or settings counts
        /// as present and is not changed.
        /// </summary>
        private void AddApiScopeIfMissing(ApiScope apiScope)
        {
            if (!allConfigurationDbContext.ApiScopes.Any(x => x.Name == apiScope.Name))
            {
                allConfigurationDbContext.ApiScopes.Add(apiScope);
            }
        }

        /// <summary>
        /// Makes sure the admin API resource and its scopes exist, or that an existing admin scope
        /// carries the role and name claims. It then checks the admin UI identity resource and the
        /// MCP scopes and resource, and renames the MCP resource when the UI URL or MCP route has
        /// changed.
        /// </summary>
        private async Task CheckForAdminUiResourcesAndCorrectValues()
        {
            //First admin api resources
            if (!allConfigurationDbContext.ApiResources.Any(apiResource =>
                    apiResource.Scopes.Any(resourceScope => resourceScope.Scope == entityStore.AdminApiScope.Name)))
            {
                // Both the full admin scope and the read-only scope are added when no resource
                // lists the admin scope.
                AddApiScopeIfMissing(entityStore.AdminApiScope.ToDuendeEntity());
                AddApiScopeIfMissing(entityStore.AdminApiReadOnlyScope.ToDuendeEntity());
                allConfigurationDbContext.ApiResources.Add(entityStore.AdminApiResource.ToDuendeEntity());
                allConfigurationDbContext.ExtendedApiResources.Add(entityStore.AdminApiResource.ToExtendedApiResource(normalizer));
            }
            else
            {
                // Make sure the admin api scope includes the role and name claims
                var adminApiScope = allConfigurationDbContext.ApiScopes.Include(apiScope => apiScope.UserClaims)
                    .FirstOrDefault(apiScope => apiScope.Name == entityStore.AdminApiScope.Name);
                // If the admin scope row is missing even though a resource lists it, neither claim
                // is added.
                if (adminApiScope != null)
                {
                    // Claims are added only when absent, so repeated runs do not duplicate them.
                    if (adminApiScope.UserClaims.All(uc => uc.Type != "role"))
                    {
                        adminApiScope.UserClaims.Add(new ApiScopeClaim() { Type = "role" });
                    }
                }
                if (adminApiScope != null)
                {
                    if (adminApiScope.UserClaims.All(uc => uc.Type != "name"))
                    {
                        adminApiScope.UserClaims.Add(new ApiScopeClaim() { Type = "name" });
                    }

                }
            }
            
            //Check for the admin UI identity resource
            if (!allConfigurationDbContext.IdentityResources.Any(x => x.Name == entityStore.AdminUiResource.Name))
            {
                // Matched by name; the extended row is added in the same step.
                allConfigurationDbContext.IdentityResources.Add(entityStore.AdminUiResource.ToDuendeEntity());
                allConfigurationDbContext.ExtendedIdentityResources.Add(entityStore.AdminUiResource.ToExtendedIdentityResource(normalizer));
            }
            
            //Check for the mcp server scopes and resource: each scope is added when missing
            AddApiScopeIfMissing(entityStore.AccessMcpScope.ToDuendeEntity());
            AddApiScopeIfMissing(entityStore.UsersReadMcpScope.ToDuendeEntity());
            AddApiScopeIfMissing(entityStore.UsersWriteMcpScope.ToDuendeEntity());
            AddApiScopeIfMissing(entityStore.UsersDeleteMcpScope.ToDuendeEntity());
            AddApiScopeIfMissing(entityStore.IdpReadMcpScope.ToDuendeEntity());
            AddApiScopeIfMissing(entityStore.IdpWriteMcpScope.ToDuendeEntity());
            AddApiScopeIfMissing(entityStore.IdpDeleteMcpScope.ToDuendeEntity());
            AddApiScopeIfMissing(entityStore.AuditsMcpScope.ToDuendeEntity());
            // The MCP resource is added only when no resource lists the access scope, however it
            // is named.
            if (!allConfigurationDbContext.ApiResources.Any(apiResource =>
                    apiResource.Scopes.Any(resourceScope => resourceScope.Scope == entityStore.AccessMcpScope.Name)))
            {
                allConfigurationDbContext.ApiResources.Add(entityStore.AdminMcpResource.ToDuendeEntity());
                allConfigurationDbContext.ExtendedApiResources.Add(entityStore.AdminMcpResource.ToExtendedApiResource(normalizer));
            }

            //The location of the mcp server may have changed, in which case the mcp resource name needs updating
            if (!allConfigurationDbContext.ApiResources.Any(apiResource => apiResource.Name == adminUiConfiguration.UIUrl + adminUiConfiguration.McpOptions.RoutePath))
            {
                //find the resource with the scope access:mcp
                var mcpResource = allConfigurationDbContext.ApiResources.FirstOrDefault(apiResource =>
                    apiResource.Scopes.Any(resourceScope => resourceScope.Scope == entityStore.AccessMcpScope.Name));
                // The expected name is UIUrl joined directly to McpOptions.RoutePath with no
                // separator added. A resource holding the access scope under any other name is
                // renamed to it.
                if (mcpResource != null)
                {
                    // The extended row is found by the old name before the rename, because its
                    // ApiResourceName still holds that name.
                    var existingExtendedApiResource = await allConfigurationDbContext.ExtendedApiResources.FirstOrDefaultAsync(x =>
                        x.ApiResourceName == mcpResource.Name);

                    // Update marks the resource as modified so the new name is written when the
                    // context is saved.
                    mcpResource.Name = adminUiConfiguration.UIUrl + adminUiConfiguration.McpOptions.RoutePath;
                    allConfigurationDbContext.ApiResources.Update(mcpResource);
                    
                    if (existingExtendedApiResource != null)
                    {
                        // Name and normalised name are both rewritten, keeping the extended row
                        // linked to the renamed resource.
                        existingExtendedApiResource.ApiResourceName = mcpResource.Name;
                        existingExtendedApiResource.NormalizedName = normalizer.NormalizeName(mcpResource.Name);
                        allConfigurationDbContext.ExtendedApiResources.Update(existingExtendedApiResource);
                    }
                }
            }
        }
        
        /// <summary>
        /// Loads both tables into memory and adds an extended row for each identity resource whose
        /// name has none yet. Existing extended rows are not changed.
        /// </summary>
        private void BuildExtendedIdentityResources()
        {
            var existingExtendedIdentityResources = allConfigurationDbContext.ExtendedIdentityResources.ToList();
            // ToList runs before Where, so the name comparison against the loaded extended rows
            // happens in memory and not in SQL.
            var extendedIdentityResources = allConfigurationDbContext.IdentityResources.ToList()
                .Where(existingIdentityResource => existingExtendedIdentityResources.All(extendedIdentityResource => existingIdentityResource.Name != extendedIdentityResource.IdentityResourceName))
                .Select(resource => new ExtendedIdentityResource()
                {
                    IdentityResourceName = resource.Name,
                    NormalizedName = normalizer.NormalizeName(resource.Name)
                });

            allConfigurationDbContext.ExtendedIdentityResources.AddRange(extendedIdentityResources);
        }

        /// <summary>
        /// Same backfill as for identity resources, matched on ApiResourceName.
        /// </summary>
        private void BuildExtendedResources()
        {
            var existingExtendedApiResources = allConfigurationDbContext.ExtendedApiResources.ToList();
            var extendedApiResources = allConfigurationDbContext.ApiResources.ToList()
                .Where(existingApiResource => existingExtendedApiResources.All(extendedApiResource => existingApiResource.Name != extendedApiResource.ApiResourceName))
                .Select(resource => new ExtendedApiResource()
                {
                    ApiResourceName = resource.Name,
                    NormalizedName = normalizer.NormalizeName(resource.Name),
                }).ToList();

            allConfigurationDbContext.ExtendedApiResources.AddRange(extendedApiResources);
        }

        /// <summary>
        /// Adds an extended row for each client whose ClientId has no extended row, carrying the
        /// description and normalised id and name.
        /// </summary>
        private void BuildExtendedClients()
        {
            var extendedClients = allConfigurationDbContext.ExtendedClients.ToList();
            var existingClients = allConfigurationDbContext.Clients.ToList();

            var clientsToBuild = new List<ExtendedClient>();
            
            foreach (var existingClient in existingClients.Where(existingClient =>
                         extendedClients.All(extendedClient => existingClient.ClientId != extendedClient.ClientId)).ToList())
            {
                var c = new ExtendedClient()
                {
                    ClientId = existingClient.ClientId,
                    Description = existingClient.Description,
                    NormalizedClientId = normalizer.NormalizeName(existingClient.ClientId),
                    NormalizedClientName = normalizer.NormalizeName(existingClient.ClientName),
                };

                // Only saml2p and wsfed set a client type. Any other protocol leaves ClientType at
                // the default ExtendedClient gives it.
                switch (existingClient.ProtocolType)
                {
                    case "saml2p":
                        c.ClientType = GenericClientType.Saml;
                        break;
                    case "wsfed":
                        c.ClientType = GenericClientType.WsFed;
                        break;
                }
                
                clientsToBuild.Add(c);
            }
            allConfigurationDbContext.ExtendedClients.AddRange(clientsToBuild);
        }

        /// <summary>
        /// Loads the admin UI client together with the collections that the repair step reads and
        /// edits. It creates the client and its extended row when missing, and otherwise repairs
        /// them.
        /// </summary>
        private void BootstrapAdminUiClient()
        {
            var existingClient = allConfigurationDbContext.Clients.Include(x => x.RedirectUris)
                .Include(x => x.PostLogoutRedirectUris)
                .Include(x => x.AllowedCorsOrigins)
                .Include(x => x.AllowedGrantTypes)
                .Include(x => x.ClientSecrets)
                .Include(x=> x.AllowedScopes)
                .FirstOrDefault(x => x.ClientId == entityStore.AdminUiClient.ClientId);
                
            // May be null when the client exists but was never backfilled; the repair step allows
            // for that.
            var extendedClient = allConfigurationDbContext.ExtendedClients.FirstOrDefault(x => x.ClientId == entityStore.AdminUiClient.ClientId);
            
            if (existingClient == null)
            {
                allConfigurationDbContext.Clients.Add(entityStore.AdminUiClient.ToDuendeEntity());
                allConfigurationDbContext.ExtendedClients.Add(entityStore.AdminUiClient.ToExtendedClient(normalizer));
            }
            else
            {
                BootstrapExistingAdminUiExtendedClient(existingClient, extendedClient);
            }
        }
        
        /// <summary>
        /// Repairs the existing admin UI client in order: secret, then outdated settings, then URIs
        /// and CORS origins, then the non-editable flag. Token type and API resource secrets are
        /// updated only when the admin API resource is found.
        /// </summary>
        private void BootstrapExistingAdminUiExtendedClient(Client existingClient, ExtendedClient extendedClient)
        {
            //If we are missing the shared secret we set it again, so we don't lock ourselves out.
            //The shared secrets stored before are removed, so a replaced secret stops working.
            if (IsUnknownClientSecret(existingClient, adminUiConfiguration.AdminUIClientSecret))
            {
                // All shared secrets are removed before the new hash is added, so only the
                // configured secret stays valid.
                var secret = "SharedSecret";
                existingClient.ClientSecrets.RemoveAll(x => x.Type == secret);
                existingClient.ClientSecrets.Add(new ClientSecret()
                    { Value = DomainMappers.HashSecret(adminUiConfiguration.AdminUIClientSecret, secret), Type = secret });
            }

            //If we are missing the scopes, set them again
            if (IsOutdatedClientConfiguration(existingClient))
            {
                // The outdated client is removed and rebuilt from the entity store, keeping its
                // Id. From here existingClient points to the rebuilt entity, so the loops below
                // compare against its collections.
                allConfigurationDbContext.Clients.Remove(existingClient);
                // A null extended row is skipped, but a new extended row is always added below.
                if (extendedClient != null) allConfigurationDbContext.ExtendedClients.Remove(extendedClient);
                
                var existingClientId = existingClient.Id;
                existingClient = entityStore.AdminUiClient.ToDuendeEntity();
                existingClient.Id = existingClientId;
                
                allConfigurationDbContext.Clients.Add(existingClient);
                allConfigurationDbContext.ExtendedClients.Add(entityStore.AdminUiClient.ToExtendedClient(normalizer));

            }
            //Redirect URI
            foreach (var redirectUri in entityStore.AdminUiClient.RedirectUris.Where(x=> existingClient.RedirectUris.All(y => x != y.RedirectUri)).ToList())
            {
                existingClient.RedirectUris.Add(new ClientRedirectUri() { RedirectUri = redirectUri});
            }
            
            //Post Logout redirect URIs
            foreach (var redirectUri in entityStore.AdminUiClient.PostLogoutRedirectUris.Where(x=> existingClient.PostLogoutRedirectUris.All(y => x != y.PostLogoutRedirectUri)).ToList())
            {
                // Same add-only merge for post-logout redirect URIs.
                existingClient.PostLogoutRedirectUris.Add(new ClientPostLogoutRedirectUri() { PostLogoutRedirectUri = redirectUri});
            }
            
            //AllowedCorsOrigins
            foreach (var corsOrigin in entityStore.AdminUiClient.AllowedCorsOrigins.Where(x=> existingClient.AllowedCorsOrigins.All(y => x != y.Origin)).ToList())
            {
                // Same add-only merge for CORS origins.
                existingClient.AllowedCorsOrigins.Add(new ClientCorsOrigin() { Origin = corsOrigin});
            }
            
            //Non editable
            existingClient.NonEditable = true;

            var existingResource = allConfigurationDbContext.ApiResources.Include(x => x.Secrets)
                .FirstOrDefault(x => x.Name == entityStore.AdminApiResource.Name);
            
            // With no saved admin API resource, the token type and resource secrets are left as
            // they are.
            if (existingResource == null)
                return;
            
            //Client access token type
            existingClient.AccessTokenType = (int) entityStore.AdminUiClient.AccessTokenType;
            
            //Api Resource secrets
            existingResource.Secrets = entityStore.AdminApiResource.ApiSecrets.Select(x=> x.ToDuendeApiSecret()).ToList();

            // Both entities are marked modified for the caller's save.
            allConfigurationDbContext.Clients.Update(existingClient);
            allConfigurationDbContext.ApiResources.Update(existingResource);
        }

        /// <summary>
        /// True when any one of the four settings is missing. For example, a client with
        /// authorization_code and PKCE but AllowOfflineAccess false is outdated and gets rebuilt.
        /// </summary>
        public static bool IsOutdatedClientConfiguration(Client existingClient)
        {
            return !existingClient.AllowedGrantTypes.Any(x => x.GrantType == "authorization_code")
                   || !existingClient.RequirePkce
                   || !existingClient.AllowOfflineAccess
                   || !existingClient.RequireClientSecret;
        }

        /// <summary>
        /// True when no stored secret equals the hash of the configured secret, including when the
        /// client has no secrets at all. The comparison is plain string equality, so the secret is
        /// recognised only if hashing the same value yields the same string.
        /// </summary>
        public static bool IsUnknownClientSecret(Client existingClient, string adminUiClientSecret)
        {
            return existingClient.ClientSecrets.All(x => x.Value != DomainMappers.HashSecret(adminUiClientSecret, "SharedSecret"));
        }
    }
}

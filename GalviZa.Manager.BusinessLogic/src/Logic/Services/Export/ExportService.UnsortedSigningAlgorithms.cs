/*
 * Builds import/export snapshots of identity configuration: either the whole system, or a set of
 * clients with only the resources and claim types they reference. For a client export, the client
 * export service fetches the clients. GetLinkedResources collects their allowed scopes, drops the
 * admin UI scopes and looks up matching resources. GetLinkedClaimTypes then gathers claim names
 * from the clients and those resources. BuildImportExportModel sorts every list and child
 * collection in place for a stable output order, then stamps metadata taken from the current user,
 * the injected clock and the version service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Duende.IdentityServer.Extensions;
using Microsoft.AspNetCore.Http;

using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export
{
    /// <summary>Service for exporting clients with full linked system data</summary>
    public class ExportService : IExportService, IFullExportService
    {
        /// <summary>
        /// Read only by GenerateExportMetadata, which needs the current request's user claims to
        /// fill in ExportedBy.
        /// </summary>
        private readonly IHttpContextAccessor httpContext;
        private readonly TimeProvider timeProvider;
        private readonly IClientExportService clientExportService;
        private readonly IResourcesExportService resourcesExportService;
        private readonly IClaimTypesExportService claimTypesExportService;
        /// <summary>
        /// Supplies the Major.Minor pair written into ExportVersion; the public constructor always
        /// creates an AdminUIVersionService for it.
        /// </summary>
        private readonly IAdminUIVersionService versionService;
        private readonly IAdminUIConfiguration adminUiConfiguration;

        /// <summary>Initialises a new instance of the <see cref="ExportService"/>.</summary>
        public ExportService(
            IHttpContextAccessor httpContext,
            TimeProvider timeProvider,
            IClientExportService clientExportService,
            IResourcesExportService resourcesExportService,
            IClaimTypesExportService claimTypesExportService,
            IAdminUIConfiguration configuration)
            : this(httpContext, timeProvider, clientExportService, resourcesExportService, claimTypesExportService, new AdminUIVersionService(), configuration)
        {
        }

        /// <summary>
        /// Lets a caller supply the version service directly. Every dependency is null-checked
        /// here, so a missing service fails at construction instead of partway through an export.
        /// </summary>
        internal ExportService(
            IHttpContextAccessor httpContext,
            TimeProvider timeProvider,
            IClientExportService clientExportService,
            IResourcesExportService resourcesExportService,
            IClaimTypesExportService claimTypesExportService,
            IAdminUIVersionService versionService,
            IAdminUIConfiguration adminUiConfiguration)
        {
            this.httpContext = httpContext ?? throw new ArgumentNullException(nameof(httpContext));
            this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
            this.clientExportService = clientExportService ?? throw new ArgumentNullException(nameof(clientExportService));
            this.resourcesExportService = resourcesExportService ?? throw new ArgumentNullException(nameof(resourcesExportService));
            this.claimTypesExportService = claimTypesExportService ?? throw new ArgumentNullException(nameof(claimTypesExportService));
            this.versionService = versionService ?? throw new ArgumentNullException(nameof(versionService));
            this.adminUiConfiguration = adminUiConfiguration ?? throw new ArgumentNullException(nameof(adminUiConfiguration));
        }

        /// <summary>Exports the full system (all clients, resources and claimTypes)</summary>        
        public async Task<ImportExportModel> ExportFullSystem()
        {
            // Null is the same argument ExportAll passes to mean all clients. Resources and claim
            // types are fetched in full rather than through the linked lookups, so items no client
            // references are exported too.
            var clients = await this.clientExportService.GetClients(null);
            var (identityResources, protectedResources) = await this.resourcesExportService.GetAllResources();
            var claimTypes = await this.claimTypesExportService.GetAllClaimTypes();

            return this.BuildImportExportModel(clients, identityResources, protectedResources, claimTypes);
        }

        /// <summary>Exports all clients (with no resources or claimTypes)</summary>        
        public Task<ImportExportModel> ExportAll()
        {
            // A null selection flows through ExportClients to GetClients, the value used here for
            // every client.
            return this.ExportClients(null);
        }

        /// <summary>Exports the specified clients (with no resources or claimTypes)</summary>        
        public Task<ImportExportModel> ExportSpecifiedClients(IEnumerable<string> clientIds)
        {
            // Null means all clients further down, so rejecting null and empty input keeps a
            // request for specific clients from widening into a full client export.
            if (clientIds == null) throw new ArgumentNullException(nameof(clientIds));
            if (!clientIds.Any()) throw new ArgumentException(nameof(clientIds));

            return this.ExportClients(clientIds);
        }

        private async Task<ImportExportModel> ExportClients(IEnumerable<string>? clientIds)
        {
            // The order of these calls matters: GetLinkedClaimTypes reads AllowedClaims from the
            // resources returned on the next line, so resources must be fetched before claim
            // types.
            var clients = await this.clientExportService.GetClients(clientIds);
            var (identityResources, protectedResources) = await this.GetLinkedResources(clients);
            var claimTypes = await this.GetLinkedClaimTypes(clients, identityResources, protectedResources);

            return this.BuildImportExportModel(clients, identityResources, protectedResources, claimTypes);
        }

        private ImportExportModel BuildImportExportModel(IEnumerable<ImportExportClient> clients, IEnumerable<ImportExportIdentityResource> identityResources, IEnumerable<ImportExportProtectedResource> protectedResources, IEnumerable<ImportExportClaimType> claimTypes)
        {
            // Sorting is by name with the default string comparer, which gives a repeatable order
            // for exports of the same data.
            var orderedIdentityResources = OrderIdentityResourcesAndCollections(identityResources);

            var orderedProtectedResources = OrderProtectedResourcesAndCollections(protectedResources);

            var orderedClients = OrderClientsAndCollections(clients);

            var importExportModel = new ImportExportModel
            {                
                Metadata = GenerateExportMetadata(),
                Clients = orderedClients,
                IdentityResources = orderedIdentityResources,
                ProtectedResources = orderedProtectedResources,
                ClaimTypes = claimTypes.OrderBy(x => x.Name).ToList(),                
            };

            return importExportModel;
        }

        public static List<ImportExportClient> OrderClientsAndCollections(IEnumerable<ImportExportClient> clients)
        {
            // Each client's collections are replaced by sorted copies, which changes the passed-in
            // client objects themselves. A null collection stays null because of the
            // null-conditional operator.
            var orderedClients = clients.OrderBy(client => client.ClientId).ToList();

            foreach (var client in orderedClients)
            {
                client.AllowedCorsOrigins = client.AllowedCorsOrigins?.OrderBy(origin => origin).ToList();
                client.AllowedGrantTypes = client.AllowedGrantTypes?.OrderBy(grantType => grantType).ToList();
                client.AllowedScopes = client.AllowedScopes?.OrderBy(scope => scope).ToList();
                client.IdentityProviderRestrictions = client.IdentityProviderRestrictions?.OrderBy(restriction => restriction).ToList();
                client.PostLogoutRedirectUris = client.PostLogoutRedirectUris?.OrderBy(uri => uri).ToList();
                client.RedirectUris = client.RedirectUris?.OrderBy(uri => uri).ToList();
                client.Claims = client.Claims?.OrderBy(claim => claim.Key).ToList();
                client.Properties = client.Properties?.OrderBy(prop => prop.Key).ToList();

                if (client.ServiceProvider != null)
                {
                    // SAML endpoints are ordered by their Index value rather than alphabetically;
                    // claim mappings are ordered by key.
                    client.ServiceProvider.AssertionConsumerServices = client.ServiceProvider.AssertionConsumerServices?.OrderBy(acs => acs.Index).ToList();
                    client.ServiceProvider.SingleLogoutServices = client.ServiceProvider.SingleLogoutServices?.OrderBy(slo => slo.Index).ToList();
                    client.ServiceProvider.ArtifactResolutionServices = client.ServiceProvider.ArtifactResolutionServices?.OrderBy(ars => ars.Index).ToList();
                    client.ServiceProvider.ClaimMappings = client.ServiceProvider.ClaimMappings?.OrderBy(claim => claim.Key).ToList();
                }

                if (client.RelyingParty != null)
                {
                    client.RelyingParty.ClaimMappings = client.RelyingParty.ClaimMappings?.OrderBy(claim => claim.Key).ToList();
                }
            }

            return orderedClients;
        }

        public static List<ImportExportProtectedResource> OrderProtectedResourcesAndCollections(IEnumerable<ImportExportProtectedResource> protectedResources)
        {
            // The returned list is new, but the resource objects inside it are the same instances,
            // and their child collections are reassigned in place.
            var orderedProtectedResources = protectedResources.OrderBy(pr => pr.Name).ToList();

            // Order child collections
            foreach (var protectedResource in orderedProtectedResources)
            {
                protectedResource.AllowedClaims = protectedResource.AllowedClaims?.OrderBy(claim => claim).ToList();
                protectedResource.AllowedAccessTokenSigningAlgorithms = protectedResource.AllowedAccessTokenSigningAlgorithms?.OrderBy(algorithm => algorithm).ToList();
                // The properties are rebuilt into a new dictionary from their key-sorted pairs.
                protectedResource.Properties = protectedResource.Properties?.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);

                // Each scope's own claims and properties are sorted first; the null-forgiving
                // operator on the next line relies on this IsNullOrEmpty check.
                if (!protectedResource.Scopes.IsNullOrEmpty())
                {
                    foreach (var scope in protectedResource.Scopes!)
                    {
                        scope.UserClaims = scope.UserClaims?.OrderBy(claim => claim).ToList();
                        scope.Properties = scope.Properties?.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
                    }
                }

                // The scope list itself is sorted by Name after its members are sorted; null stays
                // null.
                protectedResource.Scopes = protectedResource.Scopes?.OrderBy(scope => scope.Name).ToList();
            }

            return orderedProtectedResources;
        }

        public static List<ImportExportIdentityResource> OrderIdentityResourcesAndCollections(IEnumerable<ImportExportIdentityResource> identityResources)
        {
            var orderedIdentityResources = identityResources.OrderBy(x => x.Name).ToList();

            // Order child collections
            foreach (var identityResource in orderedIdentityResources)
            {
                identityResource.AllowedClaims = identityResource.AllowedClaims?.OrderBy(claim => claim).ToList();
                identityResource.Properties = identityResource.Properties?.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
            }

            return orderedIdentityResources;
        }

        /// <summary>Gets all protected resources and identity resources linked to the specified clients</summary>
        public async Task<(IEnumerable<ImportExportIdentityResource> IdentityResources, IEnumerable<ImportExportProtectedResource> ProtectedResources)> GetLinkedResources(IEnumerable<ImportExportClient> clients)
        {
            // Each client's AllowedScopes must be non-null, since List.AddRange throws
            // ArgumentNullException for a null collection.
            var linkedScopes = new List<string>();
            foreach (var client in clients)
            {
                linkedScopes.AddRange(client.AllowedScopes);
            }

            // For example, clients with scopes [openid, api1] and [api1, AdminUICustomScopeName]
            // give a lookup of openid and api1. Duplicates are removed, and admin UI scopes from
            // the constants and configuration are excluded. Except also yields distinct values.
            // The query is deferred until GetResources enumerates it.
            var scopesToLookup = linkedScopes
                .Distinct()
                .Except(ExportExcludedResourcesConstants.AdminUIScopes)
                .Except(new List<string>
                {
                    this.adminUiConfiguration.AdminUICustomScopeName,
                    this.adminUiConfiguration.AdminUIProfileCustomScopeName
                }); ;

            return await this.resourcesExportService.GetResources(scopesToLookup);
        }

        /// <summary>Gets all claim types linked to the specified clients</summary>
        public async Task<IEnumerable<ImportExportClaimType>> GetLinkedClaimTypes(IEnumerable<ImportExportClient> clients, IEnumerable<ImportExportIdentityResource> identityResources, IEnumerable<ImportExportProtectedResource> protectedResources)
        {
            // Claim names come from three places: client claim keys, identity resource
            // AllowedClaims and protected resource AllowedClaims. Every one of those collections
            // must be non-null for AddRange and Select to succeed.
            var linkedClaims = new List<string>();
            foreach (var client in clients)
            {
                linkedClaims.AddRange(client.Claims.Select(x => x.Key));
            }

            foreach (var identityResource in identityResources)
            {
                linkedClaims.AddRange(identityResource.AllowedClaims);
            }

            foreach (var protectedResource in protectedResources)
            {
                linkedClaims.AddRange(protectedResource.AllowedClaims);
            }

            // Distinct means a name found in several places is looked up once. For example, email
            // set as a client claim and allowed by an identity resource yields a single email
            // entry.
            var claimsToLookup = linkedClaims.Distinct();
            return await this.claimTypesExportService.GetSelectedClaimTypes(claimsToLookup);
        }

        /// <summary>Generates the export metadata using the current user and date/time</summary>
        public ImportExportMetadata GenerateExportMetadata()
        {
            // The null-forgiving operator assumes a request is in progress. ExportedBy takes the
            // value of the first claim whose type is exactly "name" and is null if the user has
            // none.
            var userClaims = this.httpContext.HttpContext!.User.Claims.ToList();
            var exportedBy = userClaims.FirstOrDefault(x => x.Type == "name")?.Value;

            var currentVersion = versionService.GetCurrentVersion();
            // Only Major and Minor are kept, so version 3.2.1 is recorded as "3.2".
            var exportVersion = $"{currentVersion.Major}.{currentVersion.Minor}";

            // ExportedAt comes from the injected TimeProvider, which lets a fixed clock be
            // supplied. Taking DateTime from the UTC DateTimeOffset keeps the UTC clock reading
            // and drops the offset.
            var exportMetadata = new ImportExportMetadata
            {
                ExportedBy = exportedBy,
                ExportedAt = timeProvider.GetUtcNow().DateTime,
                ExportVersion = exportVersion
            };

            return exportMetadata;
        }
    }
}

/*
 * Builds an ImportExportModel snapshot of clients, resources and claim types, either for the whole
 * system or for a chosen set of clients plus only what those clients link to. ExportFullSystem
 * asks the three export services for everything, while ExportAll and ExportSpecifiedClients go
 * through ExportClients. ExportClients derives resources from the clients' allowed scopes and
 * claim types from the claim names used by the clients and those resources. Both paths end in
 * BuildImportExportModel, which sorts every top-level list and nested collection by a fixed key
 * and stamps metadata built from the current user's name claim, the clock and the version service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Duende.IdentityServer.EntityFramework.Entities;
using Duende.IdentityServer.Extensions;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Extensions;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import;
using Microsoft.AspNetCore.Http;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export;

/// <summary>
/// Implements both the per-client export interface and the full-system export interface, so one
/// instance serves both kinds of export.
/// </summary>
public class ExportService : IExportService, IFullExportService
{
    private readonly IHttpContextAccessor httpContext;
    private readonly TimeProvider timeProvider;
    private readonly IClientExportService clientExportService;
    private readonly IResourcesExportService resourcesExportService;
    private readonly IClaimTypesExportService claimTypesExportService;
    private readonly IAdminUIVersionService versionService;
    private readonly IAdminUIConfiguration adminUiConfiguration;

    /// <summary>
    /// Delegates to the internal constructor, supplying a new AdminUIVersionService; the internal
    /// overload is the only way to pass in a different version service.
    /// </summary>
    public ExportService(
        IHttpContextAccessor httpContext,
        TimeProvider timeProvider,
        IClientExportService clientExportService,
        IResourcesExportService resourcesExportService,
        IClaimTypesExportService claimTypesExportService,
        IAdminUIConfiguration configuration)
        : this(httpContext, timeProvider, clientExportService, resourcesExportService, claimTypesExportService,
            new AdminUIVersionService(), configuration)
    {
    }

    internal ExportService(
        IHttpContextAccessor httpContext,
        TimeProvider timeProvider,
        IClientExportService clientExportService,
        IResourcesExportService resourcesExportService,
        IClaimTypesExportService claimTypesExportService,
        IAdminUIVersionService versionService,
        IAdminUIConfiguration adminUiConfiguration)
    {
        // Every dependency is null-checked here, so a missing registration fails at construction
        // rather than partway through an export.
        this.httpContext = httpContext ?? throw new ArgumentNullException(nameof(httpContext));
        this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        this.clientExportService = clientExportService ?? throw new ArgumentNullException(nameof(clientExportService));
        this.resourcesExportService =
            resourcesExportService ?? throw new ArgumentNullException(nameof(resourcesExportService));
        this.claimTypesExportService = claimTypesExportService ?? throw new ArgumentNullException(nameof(claimTypesExportService));
        this.versionService = versionService ?? throw new ArgumentNullException(nameof(versionService));
        this.adminUiConfiguration = adminUiConfiguration ?? throw new ArgumentNullException(nameof(adminUiConfiguration));
    }

    /// <summary>
    /// Unlike ExportClients, resources and claim types are fetched in full rather than filtered by
    /// the clients, so resources that no client references are exported too; the clients are
    /// fetched with the same null filter that ExportAll passes.
    /// </summary>
    public async Task<ImportExportModel> ExportFullSystem()
    {
        var clients = await this.clientExportService.GetClients(null);
        var (identityResources, protectedResources) = await this.resourcesExportService.GetAllResources();
        var claimTypes = await this.claimTypesExportService.GetAllClaimTypes();

        return this.BuildImportExportModel(clients, identityResources, protectedResources, claimTypes);
    }

    public Task<ImportExportModel> ExportAll()
    {
        return this.ExportClients(null);
    }

    /// <summary>
    /// Both a null and an empty sequence are rejected, so this path never hands ExportClients the
    /// null or empty filter that ExportAll relies on.
    /// </summary>
    public Task<ImportExportModel> ExportSpecifiedClients(IEnumerable<string> clientIds)
    {
        if (clientIds == null)
        {
            throw new ArgumentNullException(nameof(clientIds));
        }

        if (!clientIds.Any())
        {
            throw new ArgumentException(nameof(clientIds));
        }

        return this.ExportClients(clientIds);
    }

    /// <summary>
    /// The steps must run in this order: resources are looked up from the clients' scopes, and
    /// claim types need both the clients and the resources found.
    /// </summary>
    private async Task<ImportExportModel> ExportClients(IEnumerable<string> clientIds)
    {
        var clients = await this.clientExportService.GetClients(clientIds);
        var (identityResources, protectedResources) = await this.GetLinkedResources(clients);
        var claimTypes = await this.GetLinkedClaimTypes(clients, identityResources, protectedResources);

        return this.BuildImportExportModel(clients, identityResources, protectedResources, claimTypes);
    }

    /// <summary>
    /// Claim types are sorted inline by Name because, unlike the other entities, they have no
    /// nested collections to order.
    /// </summary>
    private ImportExportModel BuildImportExportModel(IEnumerable<ImportExportClient> clients,
        IEnumerable<ImportExportIdentityResource> identityResources,
        IEnumerable<ImportExportProtectedResource> protectedResources,
        IEnumerable<ImportExportClaimType> claimTypes)
    {
        var orderedIdentityResources = OrderIdentityResourcesAndCollections(identityResources);
        var orderedProtectedResources = OrderProtectedResourcesAndCollections(protectedResources);
        var orderedClients = OrderClientsAndCollections(clients);

        var model = new ImportExportModel
        {
            Metadata = this.GenerateExportMetadata(),
            Clients = orderedClients,
            IdentityResources = orderedIdentityResources,
            ProtectedResources = orderedProtectedResources,
            ClaimTypes = claimTypes.OrderBy(x => x.Name).ToList()
        };

        return model;
    }

    /// <summary>
    /// Sorts clients by ClientId and then replaces each nested collection on the same client
    /// objects with a sorted copy, so the caller's instances are changed in place; a null
    /// collection stays null because of the null-conditional operator.
    /// </summary>
    public static List<ImportExportClient> OrderClientsAndCollections(IEnumerable<ImportExportClient> clients)
    {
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
            client.AllowedIdentityTokenSigningAlgorithms =
                client.AllowedIdentityTokenSigningAlgorithms?.OrderBy(alg => alg).ToList();
            
            // Service provider endpoint lists are ordered by their Index rather than by value, and
            // claim mappings by Key; a client without a ServiceProvider or RelyingParty skips
            // these steps.
            if (client.ServiceProvider != null)
            {
                client.ServiceProvider.AssertionConsumerServices =
                    client.ServiceProvider.AssertionConsumerServices?.OrderBy(acs => acs.Index).ToList();
                client.ServiceProvider.SingleLogoutServices = 
                    client.ServiceProvider.SingleLogoutServices?.OrderBy(slo => slo.Index).ToList();
                client.ServiceProvider.ArtifactResolutionServices = 
                    client.ServiceProvider.ArtifactResolutionServices?.OrderBy(ars => ars.Index).ToList();
                client.ServiceProvider.ClaimMappings =
                    client.ServiceProvider.ClaimMappings?.OrderBy(claim => claim.Key).ToList();
            }

            if (client.RelyingParty != null) {
                client.RelyingParty.ClaimMappings =
                    client.RelyingParty.ClaimMappings?.OrderBy(claim => claim.Key).ToList();
            }
        }

        return orderedClients;
    }

    /// <summary>
    /// Sorts protected resources by Name, and for each one sorts its claims, signing algorithms,
    /// properties and scopes, changing the passed-in objects.
    /// </summary>
    public static List<ImportExportProtectedResource> OrderProtectedResourcesAndCollections(IEnumerable<ImportExportProtectedResource> protectedResources)
    {
        var orderedProtectedResources = protectedResources.OrderBy(pr => pr.Name).ToList();
        
        foreach (var protectedResource in orderedProtectedResources)
        {
            protectedResource.AllowedClaims = protectedResource.AllowedClaims?.OrderBy(claim => claim).ToList();
            protectedResource.AllowedAccessTokenSigningAlgorithms =
                protectedResource.AllowedAccessTokenSigningAlgorithms?.OrderBy(algorithm => algorithm).ToList();

            // Properties are rebuilt as a new dictionary, filled in key order, instead of a list,
            // keeping the property's dictionary type.
            protectedResource.Properties = protectedResource.Properties?.OrderBy(x => x.Key)
                .ToDictionary(x => x.Key, x => x.Value);

            // The guard skips the inner loop when Scopes is null or empty; each scope's own
            // collections are sorted before the scope list itself is reordered by Name below.
            if (!protectedResource.Scopes.IsNullOrEmpty())
            {
                foreach (var scope in protectedResource.Scopes)
                {
                    scope.UserClaims = scope.UserClaims?.OrderBy(claim => claim).ToList();
                    scope.Properties = scope.Properties?.OrderBy(x => x.Key)
                        .ToDictionary(x => x.Key, x => x.Value);
                }
            }
            protectedResource.Scopes = protectedResource.Scopes?.OrderBy(scope => scope.Name).ToList();
        }

        return orderedProtectedResources;
    }
    
    /// <summary>
    /// Same pattern for identity resources: order by Name, then sort each one's allowed claims and
    /// properties in place.
    /// </summary>
    public static List<ImportExportIdentityResource> OrderIdentityResourcesAndCollections(IEnumerable<ImportExportIdentityResource> identityResources)
    {
        var orderedIdentityResources = identityResources.OrderBy(x => x.Name).ToList();
        
        foreach (var identityResource in orderedIdentityResources)
        {
            identityResource.AllowedClaims = identityResource.AllowedClaims?.OrderBy(claim => claim).ToList();

            identityResource.Properties = identityResource.Properties?.OrderBy(x => x.Key)
                .ToDictionary(x => x.Key, x => x.Value);
        }

        return orderedIdentityResources;
    }

    /// <summary>
    /// Gathers the allowed scopes of every client and removes the admin UI scopes before looking up
    /// resources. For example, clients with scopes [openid, api1] and [api1, X], where X is the
    /// configured AdminUICustomScopeName, give [openid, api1] after Distinct and the two Except
    /// calls.
    /// </summary>
    public async Task<(IEnumerable<ImportExportIdentityResource> identityResources, IEnumerable<ImportExportProtectedResource> protectedResources)> GetLinkedResources(IEnumerable<ImportExportClient> clients)
    {
        var scopes = new List<string>();
        foreach (var client in clients)
        {
            scopes.AddRange(client.AllowedScopes);
        }
        
        // The built-in AdminUIScopes constants and the two configured custom scope names are all
        // excluded, so the admin UI's own resources never enter a client export.
        var resourceScopes = scopes.Distinct()
            .Except(ExportExcludedResourcesConstants.AdminUIScopes)
            .Except(new List<string> { this.adminUiConfiguration.AdminUICustomScopeName, this.adminUiConfiguration.AdminUIProfileCustomScopeName });
        
        return await this.resourcesExportService.GetResources(resourceScopes);
    }

    /// <summary>
    /// Collects claim names from three sources (client claim keys, identity resource allowed claims
    /// and protected resource allowed claims) and then requests only those claim types. For
    /// example, a client claim "role" and an identity resource allowing "role" and "email" give the
    /// distinct set [role, email].
    /// </summary>
    public async Task<IEnumerable<ImportExportClaimType>> GetLinkedClaimTypes(IEnumerable<ImportExportClient> clients, 
        IEnumerable<ImportExportIdentityResource> identityResources,
        IEnumerable<ImportExportProtectedResource> protectedResources)
    {
        var allLinkedClaims = new List<string>();
        foreach (var client in clients)
        {
            allLinkedClaims.AddRange(client.Claims.Select(x => x.Key));
        }

        foreach (var identityResource in identityResources)
        {
            allLinkedClaims.AddRange(identityResource.AllowedClaims);
        }

        foreach (var protectedResource in protectedResources)
        {
            allLinkedClaims.AddRange(protectedResource.AllowedClaims);
        }

        var distinctLinkedClaims = allLinkedClaims.Distinct();
        
        return await this.claimTypesExportService.GetSelectedClaimTypes(distinctLinkedClaims);
    }

    /// <summary>
    /// Needs a current HttpContext with a user; ExportedBy is null when the user has no claim of
    /// type "name".
    /// </summary>
    public ImportExportMetadata GenerateExportMetadata()
    {
        var name = this.httpContext.HttpContext.User.Claims.ToList()
            .FirstOrDefault(x => x.Type == "name")?.Value;

        var version = this.versionService.GetCurrentVersion();
        // Only the major and minor parts are kept, so version 6.3.1 is written as "6.3".
        var versionString = $"{version.Major}.{version.Minor}";

        // ExportedAt comes from the injected TimeProvider in UTC; taking DateTime from the
        // DateTimeOffset gives a value with Kind Unspecified.
        var metadata = new ImportExportMetadata
        {
            ExportedBy = name,
            ExportedAt = this.timeProvider.GetUtcNow().DateTime,
            ExportVersion = versionString
        };

        return metadata;
    }
}

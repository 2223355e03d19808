/*
 * Combines identity and protected resource exports, either in full or narrowed to a set of
 * requested scope names. GetResources loads everything through GetAllResources and then filters
 * each list in memory. Identity resources are kept by their own name, and protected resources by
 * the names of their scopes. Both filters compare against the requested names case-insensitively.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export;

public class ResourcesExportService : IResourcesExportService
{
    private readonly IIdentityResourceExportService identityResourceExportService;
    private readonly IProtectedResourceExportService protectedResourceExportService;

    public ResourcesExportService(
        IIdentityResourceExportService identityResourceExportService, 
        IProtectedResourceExportService protectedResourceExportService)
    {
        this.identityResourceExportService = identityResourceExportService 
                                             ?? throw new ArgumentNullException(nameof(identityResourceExportService));
        this.protectedResourceExportService = protectedResourceExportService 
                                              ?? throw new ArgumentNullException(nameof(protectedResourceExportService));
    }

    public async Task<(IEnumerable<ImportExportIdentityResource> IdentityResources, 
        IEnumerable<ImportExportProtectedResource> ProtectedResources)> GetAllResources()
    {
        // The two exports are awaited one after the other, not concurrently.
        var identityResources = await identityResourceExportService.GetIdentityResources();
        var protectedResource = await protectedResourceExportService.GetProtectedResources();

        return new(identityResources, protectedResource);
    }
    
    public async Task<(IEnumerable<ImportExportIdentityResource> IdentityResources, 
        IEnumerable<ImportExportProtectedResource> ProtectedResources)> GetResources(IEnumerable<string> scopes)
    {
        if (scopes == null)
        {
            throw new ArgumentNullException(nameof(scopes));
        }

        // An empty request returns two empty lists without loading anything. It does not mean "no
        // filter".
        if (!scopes.Any())
        {
            return new(
                new List<ImportExportIdentityResource>(),
                new List<ImportExportProtectedResource>());
        }

        var (identityResources, protectedResource) = await GetAllResources();
        identityResources = FilterIdentityResources(identityResources, scopes);
        protectedResource = FilterProtectedResources(protectedResource, scopes);

        return new(identityResources, protectedResource);
    }

    private IEnumerable<ImportExportIdentityResource> FilterIdentityResources(
        IEnumerable<ImportExportIdentityResource> identityResources, IEnumerable<string> scopes)
    {
        var filteredIdentityResources = new List<ImportExportIdentityResource>();
        foreach (var resource in identityResources)
        {
            // Case-insensitive match on the resource's own name, so a request for OPENID keeps a
            // resource named openid.
            if (scopes.Contains(resource.Name, StringComparer.OrdinalIgnoreCase))
            {
                filteredIdentityResources.Add(resource);
            }
        }

        return filteredIdentityResources;
    }
    
    private IEnumerable<ImportExportProtectedResource> FilterProtectedResources(
        IEnumerable<ImportExportProtectedResource> protectedResources, IEnumerable<string> scopes)
    {
        var filteredProtectedResources = new List<ImportExportProtectedResource>();
        foreach (var protectedResource in protectedResources)
        {
            foreach (var scoped in protectedResource.Scopes)
            {
                // A protected resource is kept if any of its scopes was requested. The All check
                // on Name stops a resource with several matching scopes from being added twice.
                // For example, scopes [api.read, api.write] with request [API.READ, api.write] add
                // it once. The Name comparison in that check is case-sensitive.
                if (scopes.Contains(scoped.Name, StringComparer.OrdinalIgnoreCase)
                    && filteredProtectedResources.All(x => x.Name != protectedResource.Name))
                {
                    filteredProtectedResources.Add(protectedResource);
                }
            }
        }

        return filteredProtectedResources;
    }
}

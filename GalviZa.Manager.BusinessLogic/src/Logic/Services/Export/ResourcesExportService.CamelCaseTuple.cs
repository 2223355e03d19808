using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Interfaces.Exceptions;
using GalviZa.Manager.BusinessLogic.Logic.Services.Export;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export;

public class ResourcesExportService : IResourcesExportService
{
    private readonly IIdentityResourceExportService identityResourceExportService;
    private readonly IProtectedResourceExportService protectedResourceExportService;
		
	public ResourcesExportService(IIdentityResourceExportService identityResourceExportService, IProtectedResourceExportService protectedResourceExportService)
	{
		this.identityResourceExportService = identityResourceExportService ?? throw new ArgumentNullException(nameof(identityResourceExportService));
		this.protectedResourceExportService = protectedResourceExportService ?? throw new ArgumentNullException(nameof(protectedResourceExportService));
	}

	/// <summary>
	/// Returns all resources.
	/// </summary>
	/// <returns>Both identity resources and protected (Api) resources.</returns>
	public async Task<(IEnumerable<ImportExportIdentityResource> identityResources, IEnumerable<ImportExportProtectedResource> protectedResources)> GetAllResources()
	{
		var identityResources = await identityResourceExportService.GetIdentityResources();
		var protectedResources = await protectedResourceExportService.GetProtectedResources();
		return (identityResources, protectedResources);
	}

	/// <summary>
	/// Returns all resources associated with a set of scopes.
	/// </summary>
	/// <param name="scopes">List of scopes to filter resources by.</param>
	/// <returns>Both identity resources and protected (Api) resources, filtered by scope.</returns>
	public async Task<(IEnumerable<ImportExportIdentityResource> identityResources, IEnumerable<ImportExportProtectedResource> protectedResources)> GetResources(IEnumerable<string> scopes)
	{
		// A null scope list throws, while an empty one returns two empty lists without touching
		// the stores.
		if (scopes == null)
		{
			throw new ArgumentNullException(nameof(scopes));
		}
		
		if (!scopes.Any())
		{
			return (new List<ImportExportIdentityResource>(), new List<ImportExportProtectedResource>());
		}
			
		// Everything is loaded and then filtered in memory, so the cost does not fall as the scope
		// list narrows.
		var (identityResources, protectedResources) = await GetAllResources();
		identityResources = FilterIdentityResources(identityResources, scopes);
		protectedResources = FilterProtectedResources(protectedResources, scopes);
		return (identityResources, protectedResources);
	}

	private IEnumerable<ImportExportIdentityResource> FilterIdentityResources(IEnumerable<ImportExportIdentityResource> identityResources, IEnumerable<string> scopes)
	{
		var tempResources = new List<ImportExportIdentityResource>();
		foreach (var identityResource in identityResources)
		{
			// Identity resources match by name ignoring case, so "Profile" selects a resource
			// named "profile".
			if (scopes.Contains(identityResource.Name, StringComparer.OrdinalIgnoreCase))
			{
				tempResources.Add(identityResource);
			}
		}
		
		return tempResources;
	}

    /// <summary>
    /// Keeps a resource once if any of its scopes is requested; output follows the stored order of
    /// resources, not of scopes.
    /// </summary>
    private IEnumerable<ImportExportProtectedResource> FilterProtectedResources(IEnumerable<ImportExportProtectedResource> protectedResources, IEnumerable<string> scopes)
    {
	    var tempResources = new List<ImportExportProtectedResource>();

	    foreach (var protectedResource in protectedResources)
	    {
		    foreach (var scope in protectedResource.Scopes)
		    {
			    if (scopes.Contains(scope.Name, StringComparer.OrdinalIgnoreCase))
			    {
				    // A protected resource might have numerous scopes that match the list of scopes provided.
				    // This check ensures we only add the resource once, even if multiple matching scopes exist.
				    if (tempResources.All(x => x.Name != protectedResource.Name))
				    {
					    tempResources.Add(protectedResource);
				    }
			    }
		    }
	    }
	    
	    return tempResources;
    }
}

/*
 * Exports protected resources paired with their scope records. All API resources and the scopes
 * from GetScopes(null) are loaded through one unit of work. Each resource is then mapped together
 * with the scopes whose Name it lists. The using declaration keeps the unit of work open until the
 * method returns.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export;

public class ProtectedResourceExportService : IProtectedResourceExportService
{
	private readonly IUnitOfWorkFactory uowFactory;
	private readonly IExportClientMapper mapper;

	public ProtectedResourceExportService(IUnitOfWorkFactory uowFactory, IExportClientMapper mapper)
	{
		this.uowFactory = uowFactory ?? throw new ArgumentNullException(nameof(uowFactory));
		this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
	}

    public async Task<IEnumerable<ImportExportProtectedResource>> GetProtectedResources()
    {
	    using var uow = uowFactory.Create();
		var protectedResources = await uow.ApiResourceRepository.GetAll();

		var scopes = await uow.ApiResourceRepository.GetScopes(null);
		var results = new List<ImportExportProtectedResource>();
			
		foreach (var resource in protectedResources)
		{
			// Comparison is exact and case-sensitive. A resource whose listed scopes match no
			// record is still exported, with an empty scope list.
			var associatedScopes = scopes.Where(x => resource.Scopes.Any(y => y == x.Name)).ToList();
			results.Add(mapper.MapProtectedResources(resource, associatedScopes));
		}

		return results;
    }
}

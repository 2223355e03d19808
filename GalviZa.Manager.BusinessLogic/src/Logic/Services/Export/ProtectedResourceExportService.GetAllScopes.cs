/*
 * Builds the protected (API) resource export from one unit of work. It loads all API resources and
 * all scopes, then pairs each resource with the scope records whose Name appears in that
 * resource's own Scopes list. The mapper receives each resource together with its matched scopes.
 * Results are gathered into a list before the unit of work is disposed.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export;

public class ProtectedResourceExportService : IProtectedResourceExportService
{
    private readonly IUnitOfWorkFactory uowFactory;
    private readonly IExportClientMapper mapper;

    public ProtectedResourceExportService(
        IUnitOfWorkFactory uowFactory, 
        IExportClientMapper mapper)
    {
        this.uowFactory = uowFactory ?? throw new ArgumentNullException(nameof(uowFactory));
        this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    public async Task<IEnumerable<ImportExportProtectedResource>> GetProtectedResources()
    {
        using (var uow = uowFactory.Create())
        {
            var protectedResources = await uow.ApiResourceRepository.GetAll();
            var scopes = await uow.ApiResourceRepository.GetAllScopes();

            var convertedProtectedResources = new List<ImportExportProtectedResource>();
        
            foreach (var resource in protectedResources)
            {
                // Matching is exact and case-sensitive. A scope name with no matching record is
                // skipped, and a resource with no matches gets an empty list. For example,
                // resource scopes [read, Write] against records read and write keep only read.
                var searchScopes = scopes.Where(x => resource.Scopes.Any(y => y == x.Name)).ToList();
                convertedProtectedResources.Add(mapper.MapProtectedResources(resource, searchScopes));
            }

            return convertedProtectedResources;
        }
    }
}

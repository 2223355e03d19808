/*
 * Exports identity resources and protected resources together as one named tuple, either limited
 * to the given scopes or covering all resources. Both methods return the same tuple shape.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export;

public interface IResourcesExportService
{
    Task<(IEnumerable<ImportExportIdentityResource> identityResources, IEnumerable<ImportExportProtectedResource> protectedResources)> GetResources(IEnumerable<string> scopes);

    Task<(IEnumerable<ImportExportIdentityResource> identityResources, IEnumerable<ImportExportProtectedResource> protectedResources)> GetAllResources();
}

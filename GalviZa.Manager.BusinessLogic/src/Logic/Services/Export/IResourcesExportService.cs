/*
 * Exports identity resources and protected resources together in one named tuple, either limited
 * by the given scope names or all of them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Export;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export
{
    public interface IResourcesExportService
    {
        /// <summary>
        /// Callers can read the two parts by name, as IdentityResources and ProtectedResources, or
        /// deconstruct the tuple.
        /// </summary>
        Task<(IEnumerable<ImportExportIdentityResource>
            IdentityResources,
            IEnumerable<ImportExportProtectedResource>
            ProtectedResources)>
            GetResources(IEnumerable<string> scopes);

        Task<(IEnumerable<ImportExportIdentityResource>
            IdentityResources,
            IEnumerable<ImportExportProtectedResource>
            ProtectedResources)>
            GetAllResources();
    }
}

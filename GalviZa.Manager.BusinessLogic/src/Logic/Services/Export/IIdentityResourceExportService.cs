/*
 * Returns identity resources as ImportExportIdentityResource records, and takes no argument to
 * narrow the set.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export
{
    public interface IIdentityResourceExportService
    {
        Task<IEnumerable<ImportExportIdentityResource>> GetIdentityResources();
    }
}

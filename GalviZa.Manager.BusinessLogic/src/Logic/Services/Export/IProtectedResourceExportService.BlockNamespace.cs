/*
 * Returns protected resources as ImportExportProtectedResource records, and takes no argument to
 * narrow the set.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Export;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export
{
    public interface IProtectedResourceExportService
    {
        Task<IEnumerable<ImportExportProtectedResource>> GetProtectedResources();
    }
}

/*
 * Asynchronously returns protected resources in their import/export form, with no filter argument.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export;

public interface IProtectedResourceExportService
{
    Task<IEnumerable<ImportExportProtectedResource>> GetProtectedResources();
}

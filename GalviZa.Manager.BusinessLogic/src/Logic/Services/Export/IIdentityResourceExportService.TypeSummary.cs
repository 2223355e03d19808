/*
 * Asynchronously returns identity resources in their import/export form, with no filter argument.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export;

public interface IIdentityResourceExportService
{
    Task<IEnumerable<ImportExportIdentityResource>> GetIdentityResources();
}

/*
 * Exports claim types in their import/export form, either a selection named by strings or all of
 * them.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export;

public interface IClaimTypesExportService
{
    Task<IEnumerable<ImportExportClaimType>> GetSelectedClaimTypes(IEnumerable<string> claimTypes);
    Task<IEnumerable<ImportExportClaimType>> GetAllClaimTypes();
}

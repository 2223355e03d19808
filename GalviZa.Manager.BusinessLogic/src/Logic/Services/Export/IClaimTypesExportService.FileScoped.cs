/*
 * Exports claim types, either a selected set by the given strings or all of them.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export;

public interface IClaimTypesExportService
{
    Task<IEnumerable<ImportExportClaimType>> GetSelectedClaimTypes(IEnumerable<string> claimTypes);
    Task<IEnumerable<ImportExportClaimType>> GetAllClaimTypes();
}

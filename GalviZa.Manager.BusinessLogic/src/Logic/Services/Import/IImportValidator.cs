/*
 * Checks an import model against the current system's export and reports the outcome as an
 * IdentityResult.
 */
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    public interface IImportValidator
    {
        Task<IdentityResult> ValidateImport(ImportExportModel import, ImportExportModel currentSystemExport);
    }
}

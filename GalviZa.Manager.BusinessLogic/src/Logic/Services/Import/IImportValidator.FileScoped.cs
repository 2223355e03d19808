/*
 * Validates an import against the current system's export and reports the outcome through an
 * ASP.NET Core Identity IdentityResult.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public interface IImportValidator
{
    Task<IdentityResult> ValidateImport(ImportExportModel import, ImportExportModel currentSystemExport);
}

/*
 * Turns each kind of import record into one uniform ImportResourceDto. Each entry is tagged with
 * an ImportResourceState and, optionally, the conflicts found for it. The overload is chosen by
 * the record's compile-time type. The conflicts argument defaults to null, so callers with no
 * conflicts can leave it out.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    public interface IImportResourceMapper
    {
        ImportResourceDto MapToImportResourceDto(ImportExportClient client, ImportResourceState state, List<ImportResourceConflicts> conflicts = null);
        ImportResourceDto MapToImportResourceDto(ImportExportClaimType importClaimType, ImportResourceState state, List<ImportResourceConflicts> conflicts = null);
        ImportResourceDto MapToImportResourceDto(ImportExportIdentityResource importIdentityResource, ImportResourceState state, List<ImportResourceConflicts> conflicts = null);
        ImportResourceDto MapToImportResourceDto(ImportExportProtectedResource importProtectedResource, ImportResourceState state, List<ImportResourceConflicts> conflicts = null);
    }
}

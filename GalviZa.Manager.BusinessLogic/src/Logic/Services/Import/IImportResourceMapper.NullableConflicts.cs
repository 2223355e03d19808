/*
 * Maps each import/export resource kind to an ImportResourceDto that carries an
 * ImportResourceState and optional conflicts; four overloads cover clients, claim types, identity
 * resources and protected resources.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public interface IImportResourceMapper
{
    /// <summary>
    /// conflicts defaults to null in every overload, so callers may omit it.
    /// </summary>
    ImportResourceDto MapToImportResourceDto(ImportExportClient client, ImportResourceState state, List<ImportResourceConflicts>? conflicts = null);
    
    ImportResourceDto MapToImportResourceDto(ImportExportClaimType importClaimType, ImportResourceState state, List<ImportResourceConflicts>? conflicts = null);
    
    ImportResourceDto MapToImportResourceDto(ImportExportIdentityResource importIdentityResource, ImportResourceState state, List<ImportResourceConflicts>? conflicts = null);
    
    ImportResourceDto MapToImportResourceDto(ImportExportProtectedResource importProtectedResource, ImportResourceState state, List<ImportResourceConflicts>? conflicts = null);
}

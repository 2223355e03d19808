/*
 * Compares a previous and a next version of each import/export resource kind (clients, claim
 * types, identity resources and protected resources) and yields ImportResourceConflicts items.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public interface IImportExportObjectPropertyComparator
{
    /// <summary>
    /// Argument order matters: the previous version comes first and the next one second.
    /// </summary>
    IEnumerable<ImportResourceConflicts> DiffClients(ImportExportClient previous, ImportExportClient next);
    IEnumerable<ImportResourceConflicts> DiffClaimTypes(ImportExportClaimType previous, ImportExportClaimType next);
    IEnumerable<ImportResourceConflicts> DiffIdentityResources(ImportExportIdentityResource previous, ImportExportIdentityResource next);
    IEnumerable<ImportResourceConflicts>
        DiffProtectedResources(ImportExportProtectedResource previous, ImportExportProtectedResource next);
}

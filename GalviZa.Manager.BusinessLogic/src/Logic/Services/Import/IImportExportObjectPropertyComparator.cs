/*
 * Compares an existing and an incoming version of each kind of import record. It returns the
 * differing properties as ImportResourceConflicts. Every method takes the previous version first
 * and the next one second.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    public interface IImportExportObjectPropertyComparator
    {
        IEnumerable<ImportResourceConflicts> DiffClients(ImportExportClient previous, ImportExportClient next);
        IEnumerable<ImportResourceConflicts> DiffClaimTypes(ImportExportClaimType previous, ImportExportClaimType next);
        IEnumerable<ImportResourceConflicts> DiffIdentityResources(ImportExportIdentityResource previous, ImportExportIdentityResource next);
        IEnumerable<ImportResourceConflicts> DiffProtectedResources(ImportExportProtectedResource previous, ImportExportProtectedResource next);
    }
}

/*
 * Exports every identity resource as import/export models, taking no filter.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export;

public interface IIdentityResourceExportService
{
    Task<IEnumerable<ImportExportIdentityResource>> GetIdentityResources();
}

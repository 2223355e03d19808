/*
 * Produces an ImportExportModel for export, either of everything or only of the listed client ids.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export
{
    public interface IExportService
    {
        Task<ImportExportModel> ExportAll();
        Task<ImportExportModel> ExportSpecifiedClients(IEnumerable<string> clientIds);
    }
}

/*
 * Builds export records, as ImportExportClient objects, for the clients named by the given ids.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services
{
    public interface IClientExportService
    {
        Task<IEnumerable<ImportExportClient>> GetClients(IEnumerable<string> clientIds);
    }
}

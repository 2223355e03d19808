/*
 * Produces export records of type ImportExportClient for the given set of client ids.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Export;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services;

public interface IClientExportService
{
    Task<IEnumerable<ImportExportClient>> GetClients(IEnumerable<string> clientIds);
}

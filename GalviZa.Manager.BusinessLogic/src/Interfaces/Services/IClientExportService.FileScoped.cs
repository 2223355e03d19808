/*
 * Builds export models for the clients whose ids are passed in.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services;

public interface IClientExportService
{
    Task<IEnumerable<ImportExportClient>> GetClients(IEnumerable<string> clientIds);
}

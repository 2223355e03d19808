/*
 * Service counterpart of IScopesRepository. It returns a List and PagedResult values where the
 * repository returns enumerables and (total, items) tuples.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services;

public interface IScopesService
{
    Task<List<LightweightScope>> GetAll();
    Task<PagedResult<LightweightScope>> GetPaginated(Pagination pagination, string toMatch = null);
    Task<LightweightScope> GetById(string id);
    Task<PagedResult<DuendeLightweightApiResource>> GetResourcesForScopePaginated(string scopeName, Pagination pagination); 
    Task<PagedResult<DuendeLightweightClient>> GetClientsForScopePaginated(string scopeName, Pagination pagination);
}

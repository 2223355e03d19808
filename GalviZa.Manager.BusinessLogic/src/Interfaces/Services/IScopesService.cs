/*
 * Service counterpart to IScopesRepository. It returns a List for GetAll and wraps each paged
 * query in a PagedResult instead of the repository's integer-and-items tuple.
 */
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Shared.Models;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services;



public interface IScopesService
{
    Task<List<LightweightScope>> GetAll();
    Task<PagedResult<LightweightScope>> GetPaginated(Pagination pagination, string toMatch=null);
    
    Task<LightweightScope> GetById(string id);
    
    Task<PagedResult<DuendeLightweightApiResource>> GetResourcesForScopePaginated(string scopeName, Pagination pagination);
    Task<PagedResult<DuendeLightweightClient>> GetClientsForScopePaginated(string scopeName, Pagination pagination);
}

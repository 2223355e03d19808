/*
 * Read-only access to lightweight scopes, listed whole, paged with optional match text, or fetched
 * by id. For a named scope it also pages the API resources and clients that use it.
 */
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Shared.Models;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface IScopesRepository
{
    
    Task<IEnumerable<LightweightScope>> GetAll();
    Task<(int, IEnumerable<LightweightScope>)> FindScopes(Pagination pagination, string toMatch = null);
    
    Task<LightweightScope> GetById(string id);
    
    Task<(int,List<DuendeLightweightApiResource>)> GetResourcesForScopePaginated(string scopeName, Pagination pagination);
    Task<(int, List<DuendeLightweightClient>)> GetClientsForScopePaginated(string scopeName, Pagination pagination);
}

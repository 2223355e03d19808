/*
 * Read-only queries over lightweight scopes. The paged methods return a total count with the page,
 * and look up the API resources and clients linked to a scope by its name.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface IScopesRepository
{
    Task<IEnumerable<LightweightScope>> GetAll();
    Task<(int total, IEnumerable<LightweightScope> result)> FindScopes(Pagination pagination, string toMatch = null);
    Task<LightweightScope> GetById(string id);
    Task<(int total, List<DuendeLightweightApiResource> results)> GetResourcesForScopePaginated(string scopeName, Pagination pagination);
    Task<(int total, List<DuendeLightweightClient> results)> GetClientsForScopePaginated(string scopeName, Pagination pagination);
}

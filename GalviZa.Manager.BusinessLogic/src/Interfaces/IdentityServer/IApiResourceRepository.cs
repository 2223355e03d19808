/*
 * Storage contract for API resources and their scopes. Resources are deleted and fetched by id or
 * by name, and FindResources pages them with optional match text, returning an integer with the
 * items. Scopes are added and updated as entities but deleted and fetched by name, with GetScopes
 * taking an optional query.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface IApiResourceRepository
{
    Task<IdentityResult> Add(ApiResource entity);
    Task<IdentityResult> Delete(string id);
    Task<IEnumerable<ApiResource>> GetAll();
    Task<(int, IEnumerable<ApiResource>)> FindResources(Pagination pagination, string toMatch = null);
    Task<ApiResource> GetByApiResourceName(string name);
    Task<ApiResource> GetById(string id);
    Task<IdentityResult> Update(ApiResource entity);
    
    Task<IdentityResult> AddScope(Scope entity);
    Task<IdentityResult> DeleteScope(string name);
    Task<IEnumerable<Scope>> GetScopes(string query = null);
    Task<Scope> GetByScopeName(string name);
    Task<IdentityResult> UpdateScope(Scope entity);
}

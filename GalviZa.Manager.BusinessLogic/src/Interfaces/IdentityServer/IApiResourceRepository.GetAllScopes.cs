/*
 * Declares storage of API resources and their scopes. Add, update and delete report an
 * IdentityResult, and the lookups by name or id are typed to allow null. FindResources returns one
 * page of resources together with the total match count, narrowed by an optional match string.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface IApiResourceRepository
{
    Task<IdentityResult> Add(ApiResource entity);

    Task<IdentityResult> Delete(string id);

    Task<IEnumerable<ApiResource>> GetAll();

    Task<(int Total, IEnumerable<ApiResource> ApiResources)> FindResources(Pagination pagination, string toMatch = null);
    Task<ApiResource?> GetByApiResourceName(string name);

    Task<ApiResource?> GetById(string id);

    Task<IdentityResult> Update(ApiResource entity);
    Task<IdentityResult> AddScope(Scope entity);
    Task<IdentityResult> DeleteScope(string name);
    Task<IEnumerable<Scope>> GetAllScopes();
    Task<Scope?> GetByScopeName(string name);
    Task<IdentityResult> UpdateScope(Scope entity);
}

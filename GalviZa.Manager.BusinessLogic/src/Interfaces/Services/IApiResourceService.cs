using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services;

/// <summary>
/// Protected (API) resources and the scopes they hold.
/// </summary>
public interface IApiResourceService
{
    Task<IdentityResult> Create(ApiResource resource);
    Task<IdentityResult> Delete(string id);
    Task<ApiResource> GetById(string id);
    Task<ApiResource> GetByApiResourceName(string name);
    /// <summary>
    /// The name filter is optional and defaults to null.
    /// </summary>
    Task<IList<ApiResource>> Get(string name = null);
    Task<IdentityResult> Update(ApiResource resource);
    Task<Scope> GetScopeByName(string name);
    Task<IdentityResult> CreateScope(Scope scope);
    Task<IdentityResult> UpdateScope(Scope scope);
    /// <summary>
    /// Scopes are deleted by name, while resources are deleted by id.
    /// </summary>
    Task<IdentityResult> DeleteScope(string name);
    Task<List<Scope>> GetScopesForResource(ApiResource resource);
}

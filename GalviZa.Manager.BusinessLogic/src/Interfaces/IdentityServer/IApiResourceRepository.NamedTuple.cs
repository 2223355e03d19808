/*
 * Persistence contract for API resources and their scopes. Writes report through IdentityResult,
 * resources are found by id or name, and scopes by name or an optional query.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Identity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface IApiResourceRepository
{
    Task<IdentityResult> Add(ApiResource entity);
    Task<IdentityResult> Delete(string id);
    Task<IEnumerable<ApiResource>> GetAll();
    /// <summary>
    /// Pairs the total count with one page of resources; toMatch is optional and defaults to null.
    /// </summary>
    Task<(int total, IEnumerable<ApiResource> result)> FindResources(Pagination pagination, string toMatch = null);
    Task<ApiResource> GetByApiResourceName(string name);
    Task<ApiResource> GetById(string id);
    Task<IdentityResult> Update(ApiResource entity);

    #region Scopes
    Task<IdentityResult> AddScope(Scope entity);
    /// <summary>
    /// Scopes are deleted by name, whereas resources are deleted by id.
    /// </summary>
    Task<IdentityResult> DeleteScope(string name);
    Task<IEnumerable<Scope>> GetScopes(string query = null);
    Task<Scope> GetByScopeName(string name);
    Task<IdentityResult> UpdateScope(Scope entity);
    #endregion
}

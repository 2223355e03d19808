/*
 * Declares async protected resource actions, including plain and paged listing, a list of all
 * scopes, and nested secret and scope management under each resource id.
 */
using Microsoft.AspNetCore.Mvc;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.Models;

namespace GalviZa.Manager.UI.Duende.Controllers.Internal;

public interface IProtectedResourcesInternalController
{
    Task<IActionResult> Create(CreateProtectedResourceDto resource);
    Task<IActionResult> Delete(string id);
    Task<IActionResult> GetById(string id);
    Task<IActionResult> Get(string? name = null);

    /// <summary>
    /// Paged listing defaults to page 1 with 25 items; the parameter is spelled pagesize here.
    /// </summary>
    Task<IActionResult> GetPaginated(int page = 1, int pagesize = 25, string name = null);
    Task<IActionResult> GetAllScopes();
    Task<IActionResult> Update(string id, ProtectedResourceDto resource);
    Task<IActionResult> AddSecret(string id, CreateSecretDto secret);
    Task<IActionResult> UpdateSecret(string id, int secretId, SecretDto secret);
    Task<IActionResult> DeleteSecret(string id, int secretId);
    /// <summary>
    /// Scopes within a resource are addressed by name, while secrets use an integer id.
    /// </summary>
    Task<IActionResult> AddScope(string id, ScopeDto scope);
    Task<IActionResult> UpdateScope(string id, string scopeName, ScopeDto scope);
    Task<IActionResult> DeleteScope(string id, string scopeName);
}

/*
 * Storage for identity resources, deleted and fetched by id, also fetched by name, with results
 * reported as IdentityResult.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface IIdentityResourceRepository
{
    Task<IdentityResult> Add(IdentityResource entity);
    Task<IdentityResult> Delete(string id);
    Task<IEnumerable<IdentityResource>> GetAll();
    Task<IdentityResource> GetByName(string key);
    Task<IdentityResource> GetById(string id);
    Task<IdentityResult> Update(IdentityResource entity);
}

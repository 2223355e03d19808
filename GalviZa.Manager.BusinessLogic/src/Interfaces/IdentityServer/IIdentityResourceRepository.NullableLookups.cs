/*
 * Declares identity resource storage. Add, update and delete by id report an IdentityResult,
 * GetAll lists the resources, and the lookups by name or id are typed to allow null.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface IIdentityResourceRepository
{
    Task<IdentityResult> Add(IdentityResource entity);

    Task<IdentityResult> Delete(string id);

    Task<IEnumerable<IdentityResource>> GetAll();

    Task<IdentityResource?> GetByName(string key);

    Task<IdentityResource?> GetById(string id);

    Task<IdentityResult> Update(IdentityResource entity);
}

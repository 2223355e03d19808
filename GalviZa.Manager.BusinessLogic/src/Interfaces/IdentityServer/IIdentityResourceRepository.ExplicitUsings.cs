/*
 * CRUD contract for identity resources, looked up by id or by name, with writes reported through
 * IdentityResult.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Identity;
using System.Collections.Generic;
using System.Threading.Tasks;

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

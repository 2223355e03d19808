/*
 * Service-level CRUD for identity resources, with lookup by id or name and a listing that takes an
 * optional name filter.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Identity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services;

public interface IIdentityResourceService
{
    Task<IdentityResult> Create(IdentityResource resource);
    Task<IdentityResult> Delete(string id);
    Task<IdentityResource> GetById(string id);
    Task<IdentityResource> GetByIdentityResourceName(string identityResourceName);
    Task<IList<IdentityResource>> Get(string name = null);
    Task<IdentityResult> Update(IdentityResource resource);
}

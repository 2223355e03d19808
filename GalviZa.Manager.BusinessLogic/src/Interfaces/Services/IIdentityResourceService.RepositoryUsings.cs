/*
 * Service-level operations on identity resources, reporting writes as IdentityResult. Lookups go
 * by id or by resource name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Identity;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Shared.Models;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services;

public interface IIdentityResourceService
{
    Task<IdentityResult> Create(IdentityResource resource);
    Task<IdentityResult> Delete(string id);
    
    Task<IdentityResource> GetById(string id);

    Task<IdentityResource> GetByIdentityResourceName(string identityResourceName);
    /// <summary>
    /// The name filter is optional, and results come back as an IList rather than IEnumerable.
    /// </summary>
    Task<IList<IdentityResource>> Get(string name = null);
    Task<IdentityResult> Update(IdentityResource resource);
}

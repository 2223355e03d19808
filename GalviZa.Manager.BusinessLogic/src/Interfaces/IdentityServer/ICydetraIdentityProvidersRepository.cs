/*
 * Persistence for CydetraIdentityProviderEntity keyed by scheme. Its member shapes match
 * IDynamicAuthStore, but it works on entities and Add and Update return no result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.CydetraIdentityProvider;
using GalviZa.Manager.BusinessLogic.Shared.Models;

using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface ICydetraIdentityProvidersRepository
{
    Task<bool> IsValid();
    
    Task<CydetraIdentityProviderEntity> GetByScheme(string scheme);
    
    
    Task<(int, IEnumerable<CydetraIdentityProviderEntity>)> Get(Pagination pagination, string scheme, string filters=null);
    Task Add(CydetraIdentityProviderEntity entity);
    Task Update(CydetraIdentityProviderEntity entity);
    Task Delete(string scheme);
}

/*
 * Repository for SAML service provider entities: add, update and delete return an IdentityResult;
 * reads cover all providers, one by client id, a set of ids, one with its name, and all with every
 * collection loaded.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Identity;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Repository;
public interface IServiceProviderRepository
{
    Task<IdentityResult> Add(ServiceProvider entity);
    Task<int> Count();
    Task<IdentityResult> Delete(ServiceProvider entity);
    Task<IEnumerable<ServiceProvider>> GetAll();
    Task<IdentityResult> Update(ServiceProvider entity);
    Task<ServiceProvider> GetByClientId(string clientId);
    Task<IEnumerable<ServiceProvider>> GetClientsById(IEnumerable<string> ids);
    Task<ServiceProviderWithName> GetByClientIdWithName(string extendedClientDbId);
    Task<IEnumerable<ServiceProvider>> GetAllIncludeAllCollections();
}

/*
 * Storage contract for SAML service provider entities. Add, Update and Delete report their outcome
 * as an IdentityResult. Reads return entities by client id, by a set of ids, paired with a name,
 * or with every collection loaded.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer
{
    public interface IServiceProviderRepository
    {
        Task<IdentityResult> Add(ServiceProvider entity);
        Task<int> Count();
        Task<IdentityResult> Delete(ServiceProvider entity);
        Task<IEnumerable<ServiceProvider>> GetAll();
        Task<IdentityResult> Update(ServiceProvider entity);
        Task<ServiceProvider> GetByClientId(string clientId);
        /// <summary>
        /// Takes several client ids at once, so a batch can be fetched in one call instead of one
        /// lookup per id.
        /// </summary>
        Task<IEnumerable<ServiceProvider>> GetClientsById(IEnumerable<string> ids);
        Task<ServiceProviderWithName> GetByClientIdWithExtendedClient(string clientId);
        Task<IEnumerable<ServiceProvider>> GetAllIncludeAllCollections();
    }
}

using System.Collections.Generic;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Interfaces;
using IdentityServer4.Saml.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServer
{
    /// <summary>
    /// Repository for SAML service providers with a string key. Lookups can include the extended
    /// client name or every collection property.
    /// </summary>
    public interface IServiceProviderRepository : IRepository<ServiceProvider, string>
    {
        /// <summary>
        /// Gets entity by id including its extended properties.
        /// </summary>
        /// <param name="key">The key.</param>
        Task<ServiceProviderWithName> GetByKeyWithExtendedClient(string key);

        /// <summary>
        /// Gets all service providers with all collection propertes included.
        /// </summary>
        Task<IEnumerable<ServiceProvider>> GetAllIncludeAllCollections();
    }
}

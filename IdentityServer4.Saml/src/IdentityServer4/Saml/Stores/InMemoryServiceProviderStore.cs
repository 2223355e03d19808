using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Stores.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Stores
{
    /// <summary>
    /// Default in memory store of service providers
    /// </summary>
    /// <seealso cref="IdentityServer4.Saml.Stores.Interfaces.IServiceProviderStore" />
    public class InMemoryServiceProviderStore : IServiceProviderStore
    {
        /// <summary>
        /// The sequence is enumerated again on every lookup, so any change to the source collection
        /// shows up in later results.
        /// </summary>
        private readonly IEnumerable<ServiceProvider> serviceProviders;
        /// <summary>
        /// Initializes a new instance of the <see cref="InMemoryServiceProviderStore" /> class.
        /// </summary>
        /// <param name="serviceProviders">The service providers.</param>
        public InMemoryServiceProviderStore(IEnumerable<ServiceProvider> serviceProviders)
        {
            this.serviceProviders = serviceProviders;
        }

        /// <summary>
        /// Asynchronously finds the service provider by the specified unique identifier (Entity Id).
        /// </summary>
        /// <param name="entityId">The unique identifier.</param>
        /// <returns></returns>
        public Task<ServiceProvider> FindServiceProviderByEntityIdAsync(string entityId)
        {
            // The match is exact and case-sensitive; null comes back when nothing matches, and
            // when entity ids repeat the first one wins.
            return Task.FromResult(serviceProviders.FirstOrDefault(x => x.EntityId == entityId));
        }

        /// <summary>
        /// Asynchronously gets the service providers that allow Idp initiated SSO.
        /// </summary>
        public Task<IEnumerable<ServiceProvider>> GetIdpInitiatedCompatibleSsoServiceProviders()
        {
            // Filtering is deferred, so the list is built only when the caller enumerates the
            // result.
            return Task.FromResult(serviceProviders.Where(x => x.AllowIdpInitiatedSso));
        }
    }
}

/*
 * Looks up a service provider by entity ID and lists the providers that can take IdP-initiated
 * SSO.
 */
using IdentityServer4.Saml.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Stores.Interfaces
{
    public interface IServiceProviderStore
    {
        Task<ServiceProvider> FindServiceProviderByEntityIdAsync(string entityId);

        Task<IEnumerable<ServiceProvider>> GetIdpInitiatedCompatibleSsoServiceProviders();
    }
}

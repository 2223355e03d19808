/*
 * Reads SAML service provider configuration through the EF Core context and returns runtime models
 * built by the mappers. Both queries eagerly load signing certificates, assertion consumer
 * services, single logout services and claim mappings, so the mappers receive those collections
 * filled in. The store's lifetime follows the injected context, which the registration makes
 * scoped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IdentityServer4.Saml.EntityFramework.Entities;
using IdentityServer4.Saml.EntityFramework.Interfaces;
using IdentityServer4.Saml.EntityFramework.Mappers;
using IdentityServer4.Saml.Models;
using ServiceProvider = IdentityServer4.Saml.Models.ServiceProvider;
using IdentityServer4.Saml.Stores.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace IdentityServer4.Saml.EntityFramework.Stores
{
    public class ServiceProviderStore : IServiceProviderStore
    {
        private readonly ISamlConfigurationDbContext context;

        public ServiceProviderStore(ISamlConfigurationDbContext context)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public async Task<ServiceProvider> FindServiceProviderByEntityIdAsync(string entityId)
        {
            if (string.IsNullOrWhiteSpace(entityId))
            {
                throw new ArgumentException($"Value cannot be null or whitespace.", nameof(entityId));
            }

            // When no row matches, FirstOrDefaultAsync gives null, and the null-conditional call
            // below turns that into a null result.
            var provider = await this.context.ServiceProviders
                .Include(x => x.SigningCertificates)
                .Include(x => x.AssertionConsumerServices)
                .Include(x => x.SingleLogoutServices)
                .Include(x => x.ClaimsMapping)
                .FirstOrDefaultAsync(x => x.EntityId == entityId);

            return provider?.ToModel();
        }

        public async Task<IEnumerable<ServiceProvider>> GetIdpInitiatedCompatibleSsoServiceProviders()
        {
            var providers = await this.context.ServiceProviders
                .Include(x => x.SigningCertificates)
                .Include(x => x.AssertionConsumerServices)
                .Include(x => x.SingleLogoutServices)
                .Include(x => x.ClaimsMapping)
                .Where(x => x.AllowIdpInitiatedSso == true)
                .ToListAsync();

            // The rows are already loaded, but the mapping is deferred, so each enumeration of the
            // result runs ToModel again and creates new certificate objects.
            return providers.Select(x => x.ToModel());
        }
    }
}

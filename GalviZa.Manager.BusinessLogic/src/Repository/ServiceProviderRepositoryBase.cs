using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Repository
{
    /// <summary>
    /// The Service Provider Repository.
    /// </summary>
    public abstract class ServiceProviderRepositoryBase : IServiceProviderRepository
    {
        private readonly DbSet<ServiceProvider> serviceProviders;

        /// <summary>
        /// Initializes an instance of the <see cref="ServiceProviderRepositoryBase"/> class.
        /// </summary>
        /// <param name="serviceProviders">The set of service providers.</param>
        /// <exception cref="ArgumentNullException">Argument null exception.</exception>
        protected ServiceProviderRepositoryBase(DbSet<ServiceProvider> serviceProviders)
        {
            this.serviceProviders = serviceProviders ?? throw new ArgumentNullException(nameof(serviceProviders));
        }

        /// <summary>
        /// The add async.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        public Task<IdentityResult> Add(ServiceProvider entity)
        {
            // Only stages the insert in the DbSet. Saving is left to whoever owns the context, and
            // the result is always Success.
            serviceProviders.Add(entity);
            return Task.FromResult(IdentityResult.Success);
        }

        /// <summary>
        /// Gets the number of service providers.
        /// </summary>
        /// <returns>The number of service providers.</returns>
        public Task<int> Count()
        {
            return this.serviceProviders.CountAsync();
        }

        /// <summary>
        /// The delete async.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        public Task<IdentityResult> Delete(ServiceProvider entity)
        {
            // Only stages the removal; always reports Success, even before anything is saved.
            serviceProviders.Remove(entity);
            return Task.FromResult(IdentityResult.Success);
        }

        /// <summary>
        /// The get all async.
        /// </summary>
        /// <returns>The <see cref="Task"/>.</returns>
        public async Task<IEnumerable<ServiceProvider>> GetAll()
        {
            return await serviceProviders.ToListAsync();
        }

        /// <summary>
        /// Gets the Service Provider by Client ID.
        /// </summary>
        /// <param name="clientId">The client ID.</param>
        /// <returns>The <see cref="ServiceProvider"/>.</returns>
        public abstract Task<ServiceProvider?> GetByClientId(string clientId);

        /// <summary>
        /// Gets the Service Providers by IDs.
        /// </summary>
        /// <param name="ids">The requested IDs.</param>
        /// <returns>The requested Service Providers.</returns>
        public abstract Task<IEnumerable<ServiceProvider>> GetClientsById(IEnumerable<string> ids);

        /// <summary>
        /// Gets the Service Provider with name by Client ID.
        /// </summary>
        /// <param name="extendedClientDbId">The client ID.</param>
        /// <returns>The <see cref="ServiceProviderWithName"/>.</returns>
        public abstract Task<ServiceProviderWithName> GetByClientIdWithName(string extendedClientDbId);

        /// <summary>
        /// The update.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        public Task<IdentityResult> Update(ServiceProvider entity)
        {
            // Attach starts tracking the detached entity, and Update then marks all of its
            // properties modified. Attach throws if a different instance with the same key is
            // already tracked.
            serviceProviders.Attach(entity);
            serviceProviders.Update(entity);
            return Task.FromResult(IdentityResult.Success);
        }

        /// <summary>
        /// The get all deep in the object heirarchy.
        /// </summary>
        /// <returns>The servide provider fully attached..</returns>
        public async Task<IEnumerable<ServiceProvider>> GetAllIncludeAllCollections()
        {
            // Loads every service provider with all five collections in one query, so the cost
            // grows with the whole table.
            return await GetAllDeep().ToListAsync();
        }

        /// <summary>
        /// Attached the entity to the context for eager loading. 
        /// </summary>
        /// <param name="entity">The entity.</param>
        protected void AttachEntity(ServiceProvider entity)
        {
            this.serviceProviders.Attach(entity);
        }

        /// <summary>
        /// Utility method to get entire datasets in search queries.
        /// </summary>
        /// <returns>The service providers with all collections included.</returns>
        protected IIncludableQueryable<ServiceProvider, List<SingleLogoutService>> GetAllDeep()
        {
            // The return type is tied to the last Include, so reordering these calls changes the
            // signature seen by subclasses.
            return this.serviceProviders.Include(x => x.AssertionConsumerServices)
                                        .Include(x => x.ArtifactResolutionServices)
                                        .Include(x => x.ClaimsMapping)
                                        .Include(x => x.SigningCertificates)
                                        .Include(x => x.SingleLogoutServices);
        }
    }
}

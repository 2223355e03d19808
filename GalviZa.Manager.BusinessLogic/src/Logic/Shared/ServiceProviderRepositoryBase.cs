/*
 * Abstract repository over a DbSet of SAML service providers: Add, Delete and Update only change
 * change-tracker state and return a completed success result. GetAll loads the providers alone,
 * while GetAllIncludeAllCollections runs the shared GetAllDeep query to also load endpoint,
 * claim-mapping and certificate collections. Lookups by id are left to derived classes.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Shared
{
	public abstract class ServiceProviderRepositoryBase : IServiceProviderRepository
	{
		private readonly DbSet<ServiceProvider> serviceProviders;

		protected ServiceProviderRepositoryBase(DbSet<ServiceProvider> serviceProviders)
		{
			this.serviceProviders = serviceProviders ?? throw new ArgumentNullException(nameof(serviceProviders));
		}

		public Task<IdentityResult> Add(ServiceProvider entity)
		{
			this.serviceProviders.Add(entity);

			return Task.FromResult(IdentityResult.Success);
		}

		public Task<int> Count()
		{
			return this.serviceProviders.CountAsync();
		}

		public Task<IdentityResult> Delete(ServiceProvider entity)
		{
			this.serviceProviders.Remove(entity);

			return Task.FromResult(IdentityResult.Success);
		}

		public async Task<IEnumerable<ServiceProvider>> GetAll()
		{
			// Related collections are not loaded here; use GetAllIncludeAllCollections when they
			// are needed.
			return await this.serviceProviders.ToListAsync();
		}

		public abstract Task<ServiceProvider> GetByClientId(string clientId);

		public abstract Task<IEnumerable<ServiceProvider>> GetClientsById(IEnumerable<string> ids);

		public Task<IdentityResult> Update(ServiceProvider entity)
		{
			// Attach then Update marks the entity Modified, so every column is written on the next
			// save.
			this.serviceProviders.Attach(entity);
			this.serviceProviders.Update(entity);

			return Task.FromResult(IdentityResult.Success);
		}

		public abstract Task<ServiceProviderWithName> GetByClientIdWithExtendedClient(string key);

		public async Task<IEnumerable<ServiceProvider>> GetAllIncludeAllCollections()
		{
			return await GetAllDeep().ToListAsync();
		}

		protected void AttachEntity(ServiceProvider entity)
		{
			this.serviceProviders.Attach(entity);
		}

		/// <summary>
		/// Returns an unexecuted query so derived classes can add filters before running it; the
		/// declared return type follows from SingleLogoutServices being the last Include.
		/// </summary>
		protected IIncludableQueryable<ServiceProvider, List<SingleLogoutService>> GetAllDeep()
		{
			return serviceProviders.Include(x => x.AssertionConsumerServices)
								   .Include(x => x.ArtifactResolutionServices)
								   .Include(x => x.ClaimsMapping)
								   .Include(x => x.SigningCertificates)
								   .Include(x => x.SingleLogoutServices);
		}
	}
}

/*
 * Stores and reads SAML service providers through an Entity Framework Core configuration context.
 * Add, Delete and Update only stage changes on the tracked context and report success at once,
 * with no SaveChanges call, so nothing is written until the context is saved. The read methods
 * build on one shared query that loads each provider's four child collections. The key lookups
 * join providers to extended clients by matching the provider's EntityId to a ClientId.
 */
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces;
using IdentityServer4.Saml.EntityFramework.Entities;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServer
{
    public class ServiceProviderRepository : IServiceProviderRepository, IRepository<ServiceProvider, string>
    {
        /// <summary>
        /// Every method shares this context, so changes staged by one call stay pending alongside
        /// those of other calls until the context is saved.
        /// </summary>
        private readonly AllConfigurationDbContext context;


        public ServiceProviderRepository(AllConfigurationDbContext context)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }


        public Task<IdentityResult> Add(ServiceProvider entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // This only marks the entity as Added. The insert happens on the next save, and the
            // success result does not reflect it.
            context.ServiceProviders.Add(entity);
            return Task.FromResult(IdentityResult.Success);
        }


        public Task<int> Count()
        {
            return context.ServiceProviders.CountAsync();
        }


        public Task<IdentityResult> Delete(ServiceProvider entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            context.ServiceProviders.Remove(entity);
            return Task.FromResult(IdentityResult.Success);
        }


        public Task<IEnumerable<ServiceProvider>> Find(Expression<Func<ServiceProvider, bool>> expression)
        {
            // This always throws, so callers must use the key or list methods instead.
            throw new NotImplementedException("Lets not expose this kind of API up the stack, allowing developers to effectively write raw SQL in the service layer");
        }


        public async Task<IEnumerable<ServiceProvider>> GetAll()
        {
            return await context.ServiceProviders.ToListAsync();
        }


        public async Task<IEnumerable<ServiceProvider>> GetAllIncludeAllCollections()
        {
            return await GetAllDeep().ToListAsync();
        }


        /// <summary>
        /// The key is matched against the extended client's ClientId, which the join equates to the
        /// provider's EntityId. Because this is an inner join, a provider with no extended client
        /// row is never found, and the method returns null.
        /// </summary>
        public async Task<ServiceProvider> GetByKey(string key)
        {
            return await GetAllDeep()
            .Join(context.ExtendedClients, sp => sp.EntityId, ec => ec.ClientId, (sp, ec) => new { sp, ec })
            .Where(j => j.ec.ClientId == key)
            .Select(j => j.sp)
            .FirstOrDefaultAsync();
        }


        /// <summary>
        /// Unlike GetByKey, the key here is the extended client's Id. A match also needs a Clients
        /// row with the same ClientId, and that row supplies the returned name.
        /// </summary>
        public async Task<ServiceProviderWithName> GetByKeyWithExtendedClient(string key)
        {
            ServiceProviderWithName serviceProviderWithName = await GetAllDeep()
            .Join(context.ExtendedClients, sp => sp.EntityId, ec => ec.ClientId, (sp, ec) => new { sp, ec })
            .Join(context.Clients, sp => sp.ec.ClientId, c => c.ClientId, (sp, c) => new { ec = sp, c = c })
            .Where(j => j.ec.ec.Id == key)
            .Select(j => new ServiceProviderWithName(j.ec.sp, j.c.ClientName, j.ec.ec.Id))
            .FirstOrDefaultAsync();

            if (serviceProviderWithName != null)
            {
                // attach to the DB context so that it can see the SigningCertificates within it's AuthnRequest.CheckCertificates
                context.Attach(serviceProviderWithName.ServiceProvider);
            }

            return serviceProviderWithName;
        }


        /// <summary>
        /// Returning the includable type of the last Include lets callers keep composing joins and
        /// filters on top of the fully loaded query.
        /// </summary>
        private Microsoft.EntityFrameworkCore.Query.IIncludableQueryable<ServiceProvider, List<SingleLogoutService>> GetAllDeep()
        {
            return context.ServiceProviders
            .Include(x => x.AssertionConsumerServices)
            .Include(x => x.ClaimsMapping)
            .Include(x => x.SigningCertificates)
            .Include(x => x.SingleLogoutServices);
        }


        public Task<IdentityResult> Update(ServiceProvider entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            context.ServiceProviders.Attach(entity);
            // Update marks the entity as Modified, so all its columns are written on the next
            // save.
            context.ServiceProviders.Update(entity);
            return Task.FromResult(IdentityResult.Success);
        }
    }
}

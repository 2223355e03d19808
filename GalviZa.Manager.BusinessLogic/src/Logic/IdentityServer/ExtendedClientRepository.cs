/*
 * Keeps the extended client records of ExtendedConfigurationDbContext behind
 * IExtendedClientRepository, following the same pattern. Writes are staged in the change tracker
 * and succeed immediately, leaving the save to the caller. The lookups each return the first row
 * that matches one column, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServer
{
    public class ExtendedClientRepository : IExtendedClientRepository
    {
        private readonly ExtendedConfigurationDbContext context;

        public ExtendedClientRepository(ExtendedConfigurationDbContext context)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public Task<IdentityResult> Add(ExtendedClient entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // The discard drops the EntityEntry returned by the context; the entity is only marked
            // Added until the context is saved.
            _ = context.ExtendedClients!.Add(entity);

            return Task.FromResult(IdentityResult.Success);
        }

        public Task<IdentityResult> Delete(ExtendedClient entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            _ = context.ExtendedClients!.Remove(entity);

            return Task.FromResult(IdentityResult.Success);
        }

        public async Task<IEnumerable<ExtendedClient>> GetAll()
        {
            return await context.ExtendedClients.ToListAsync();
        }

        public async Task<ExtendedClient> GetByKey(string key)
        {
            // Looks up by the Id key, which is a separate column from the ClientId used by
            // GetByClientId.
            return await context.ExtendedClients.FirstOrDefaultAsync(x => x.Id == key);
        }

        public async Task<ExtendedClient> GetByClientId(string clientid)
        {
            return await context.ExtendedClients.FirstOrDefaultAsync(x => x.ClientId == clientid);
        }

        /// <summary>
        /// The argument is compared exactly as given, so the caller must pass an already normalized
        /// name to get a match. With no ordering, which of several matching rows comes back is up
        /// to the database.
        /// </summary>
        public async Task<ExtendedClient> GetByNormalizedClientName(string normalizedClientName)
        {
            return await context.ExtendedClients.FirstOrDefaultAsync(x => x.NormalizedClientName == normalizedClientName);
        }

        public Task<IdentityResult> Update(ExtendedClient entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // Attach begins tracking and Update marks the entity modified, so the save writes all
            // its columns.
            _ = context.ExtendedClients.Attach(entity);
            _ = context.ExtendedClients.Update(entity);
            return Task.FromResult(IdentityResult.Success);
        }

        public Task<int> Count()
        {
            // Counted in the database without loading any rows.
            return context.ExtendedClients.CountAsync();
        }
    }
}

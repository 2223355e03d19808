/*
 * Stores and reads the extended API resource records of ExtendedConfigurationDbContext behind
 * IExtendedApiResourceRepository. Writes are only staged in the context's change tracker and
 * reported as success at once, so the caller must save the context for them to take effect. Reads
 * query the database directly and return the entities without any related data.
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
    public class ExtendedApiResourceRepository : IExtendedApiResourceRepository
    {
        private readonly ExtendedConfigurationDbContext context;

        public ExtendedApiResourceRepository(ExtendedConfigurationDbContext context)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public Task<IdentityResult> Add(ExtendedApiResource entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // The entity is only marked Added here; the insert and any key or constraint failure
            // happen when the context is saved.
            context.ExtendedApiResources.Add(entity);

            return Task.FromResult(IdentityResult.Success);
        }

        public Task<IdentityResult> Delete(ExtendedApiResource entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            context.ExtendedApiResources.Remove(entity);

            return Task.FromResult(IdentityResult.Success);
        }

        public async Task<IEnumerable<ExtendedApiResource>> GetAll()
        {
            return await context.ExtendedApiResources.ToListAsync();
        }

        /// <summary>
        /// Looks up by the Id string key and returns null when nothing matches.
        /// </summary>
        public async Task<ExtendedApiResource> GetByKey(string key)
        {
            return await context.ExtendedApiResources.FirstOrDefaultAsync(x => x.Id == key);
        }

        /// <summary>
        /// Matches the name exactly as given and returns null when none match. With no ordering,
        /// the database decides which row comes back if several share the name.
        /// </summary>
        public async Task<ExtendedApiResource> GetByApiResourceName(string apiResourceName)
        {
            return await context.ExtendedApiResources.FirstOrDefaultAsync(x => x.ApiResourceName == apiResourceName);
        }

        public Task<IdentityResult> Update(ExtendedApiResource entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // Attach begins tracking the entity and Update marks it modified, so saving writes
            // every column of the row.
            context.ExtendedApiResources.Attach(entity);
            context.ExtendedApiResources.Update(entity);
            return Task.FromResult(IdentityResult.Success);
        }

        public Task<int> Count()
        {
            return context.ExtendedApiResources.CountAsync();
        }
    }
}

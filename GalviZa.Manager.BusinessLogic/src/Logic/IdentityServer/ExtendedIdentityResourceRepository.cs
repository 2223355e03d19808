using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServer
{
    /// <summary>
    /// Provides a repository implementation for managing extended identity resource entities within the data context.
    /// </summary>
    public class ExtendedIdentityResourceRepository : IExtendedIdentityResourceRepository, IRepository<ExtendedIdentityResource, string>
    {
        /// <summary>
        /// Only the extended configuration context is needed, because this repository uses no set
        /// declared on AllConfigurationDbContext.
        /// </summary>
        private readonly ExtendedConfigurationDbContext context;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedIdentityResourceRepository"/> class with the specified database context.
        /// </summary>
        /// <param name="context">
        /// The database context used for accessing extended identity resource entities.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when the provided <paramref name="context"/> is null.
        /// </exception>
        public ExtendedIdentityResourceRepository(ExtendedConfigurationDbContext context) 
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Adds a new extended identity resource entity asynchronously.
        /// </summary>
        /// <param name="entity">The entity to add to the data store.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the result of the add operation.</returns>
        /// <exception cref="ArgumentNullException">Thrown when the <paramref name="entity"/> parameter is null.</exception>
        public Task<IdentityResult> Add(ExtendedIdentityResource entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // This only starts tracking the entity as Added. Nothing reaches the database until
            // SaveChanges is called on the shared context, so Success here does not mean the row
            // was stored.
            context.ExtendedIdentityResources.Add(entity);
            return Task.FromResult(IdentityResult.Success);
        }

        /// <summary>
        /// Deletes an extended identity resource entity asynchronously.
        /// </summary>
        /// <param name="entity">The entity to delete from the data store.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the result of the delete operation.</returns>
        /// <exception cref="ArgumentNullException">Thrown when the <paramref name="entity"/> parameter is null.</exception>
        public Task<IdentityResult> Delete(ExtendedIdentityResource entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // Remove on an entity this context is not tracking attaches it and marks it Deleted.
            // The row is removed only when the context saves.
            context.ExtendedIdentityResources.Remove(entity);
            return Task.FromResult(IdentityResult.Success);
        }

        /// <summary>
        /// Gets all extended identity resource entities asynchronously.
        /// </summary>
        /// <returns>A task that represents the asynchronous operation. The task result contains a list of <see cref="ExtendedIdentityResource"/> entities.</returns>
        public async Task<IEnumerable<ExtendedIdentityResource>> GetAll()
        {
            // The entities come back tracked by this context, so changes made to them are saved on
            // the next SaveChanges even without calling Update.
            return await context.ExtendedIdentityResources.ToListAsync();
        }

        /// <summary>
        /// Gets an extended identity resource entity by its key asynchronously.
        /// </summary>
        /// <param name="key">The key of the entity to be retrieved.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the <see cref="ExtendedIdentityResource"/> entity with the specified key.</returns>
        public async Task<ExtendedIdentityResource> GetByKey(string key)
        {
            // This matches on Id and returns null when no row matches.
            return await context.ExtendedIdentityResources
                .FirstOrDefaultAsync(x => x.Id == key);
        }

        /// <summary>
        /// Gets an extended identity resource entity by its identity resource name asynchronously.
        /// </summary>
        /// <param name="identityResourceName">The identity resource name of the entity to be retrieved.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the <see cref="ExtendedIdentityResource"/> entity with the specified identity resource name.</returns>
        public async Task<ExtendedIdentityResource> GetByIdentityResourceName(string identityResourceName)
        {
            // No order is given, so if several records share the name, the first row the database
            // returns is used.
            return await context.ExtendedIdentityResources
                .FirstOrDefaultAsync(x => x.IdentityResourceName == identityResourceName);
        }

        /// <summary>
        /// Updates an existing extended identity resource entity asynchronously.
        /// </summary>
        /// <param name="entity">The entity to update in the data store.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the result of the update operation.</returns>
        /// <exception cref="ArgumentNullException">Thrown when the <paramref name="entity"/> parameter is null.</exception>
        public Task<IdentityResult> Update(ExtendedIdentityResource entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // Attach throws if a different instance with the same key is already tracked, for
            // example one loaded earlier through GetByKey on the same context. Update then marks
            // every property Modified, so all columns are written on save.
            context.ExtendedIdentityResources.Attach(entity);
            context.ExtendedIdentityResources.Update(entity);
            return Task.FromResult(IdentityResult.Success);
        }

        /// <summary>
        /// Gets the count of all extended identity resource entities asynchronously.
        /// </summary>
        /// <returns>A task that represents the asynchronous operation. The task result contains the count of <see cref="ExtendedIdentityResource"/> entities.</returns>
        public Task<int> Count()
        {
            // The count runs in the database over all rows, without loading them.
            return context.ExtendedIdentityResources.CountAsync();
        }
    }
}

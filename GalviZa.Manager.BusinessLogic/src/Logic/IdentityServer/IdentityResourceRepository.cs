using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Interfaces;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServer
{
    /// <summary>
    /// Implements the repository pattern for managing instances of the <see cref="IdentityResource"/> entity.
    /// </summary>
    /// <remarks>
    /// This repository provides methods to add, delete, update, retrieve, and count <see cref="IdentityResource"/> entities within the context.
    /// </remarks>
    public class IdentityResourceRepository : IRepository<IdentityResource, string>
    {
        /// <summary>
        /// This needs AllConfigurationDbContext because the IdentityResources set is declared
        /// there.
        /// </summary>
        private readonly AllConfigurationDbContext context;

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityResourceRepository"/> class with the specified context.
        /// </summary>
        /// <param name="context">The <see cref="AllConfigurationDbContext"/> instance to use for data access.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="context"/> is <c>null</c>.</exception>
        public IdentityResourceRepository(AllConfigurationDbContext context) 
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Asynchronously adds a new identity resource to the data store.
        /// </summary>
        /// <param name="entity">The identity resource entity to be added.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the result of the add operation.</returns>
        /// <exception cref="ArgumentNullException">Thrown when the <paramref name="entity"/> parameter is null.</exception>
        public Task<IdentityResult> Add(IdentityResource entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // The entity is only tracked as Added here; the row is stored when the caller saves
            // the context.
            context.IdentityResources.Add(entity);
            return Task.FromResult(IdentityResult.Success);
        }

        /// <summary>
        /// Asynchronously deletes an identity resource from the data store.
        /// </summary>
        /// <param name="entity">The identity resource entity to be deleted.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the result of the delete operation.</returns>
        /// <exception cref="ArgumentNullException">Thrown when the <paramref name="entity"/> parameter is null.</exception>
        public Task<IdentityResult> Delete(IdentityResource entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // The entity is only marked Deleted here; the row goes on the next SaveChanges of the
            // shared context.
            context.IdentityResources.Remove(entity);
            return Task.FromResult(IdentityResult.Success);
        }

        /// <summary>
        /// Asynchronously retrieves all entities from the repository with their related data.
        /// </summary>
        /// <returns>A task that represents the asynchronous operation. The task result contains the collection of retrieved entities.</returns>
        public async Task<IEnumerable<IdentityResource>> GetAll()
        {
            // UserClaims and Properties are loaded eagerly so callers receive them filled in.
            // Without these Include calls they would be left unloaded.
            return await context.IdentityResources
                .Include(x => x.UserClaims)
                .Include(x => x.Properties)
                .ToListAsync();
        }

        /// <summary>
        /// Asynchronously retrieves an entity by its key with related data.
        /// </summary>
        /// <param name="key">The key of the entity to retrieve.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the entity with the specified key, or null if no entity is found.</returns>
        public async Task<IdentityResource> GetByKey(string key)
        {
            // The key here is the resource Name, not Id. The result is null when no resource has
            // that name.
            return await context.IdentityResources
                .Include(x => x.UserClaims)
                .Include(x => x.Properties)
                .FirstOrDefaultAsync(x => x.Name == key);
        }

        /// <summary>
        /// Asynchronously updates an existing identity resource in the data store.
        /// </summary>
        /// <param name="entity">The identity resource entity to be updated.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the result of the update operation.</returns>
        /// <exception cref="ArgumentNullException">Thrown when the <paramref name="entity"/> parameter is null.</exception>
        public Task<IdentityResult> Update(IdentityResource entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // Attach throws if another instance with the same key is already tracked by this
            // context. Update marks the whole graph, including any attached claims and properties,
            // for writing. Children without key values are marked Added.
            context.IdentityResources.Attach(entity);
            context.IdentityResources.Update(entity);
            return Task.FromResult(IdentityResult.Success);
        }

        /// <summary>
        /// Returns the number of identity resources in the context asynchronously.
        /// </summary>
        /// <returns>A task that represents the asynchronous operation. The task result contains the number of identity resources.</returns>
        public Task<int> Count()
        {
            // The count runs in the database without loading any rows.
            return context.IdentityResources.CountAsync();
        }
    }
}

/*
 * Reads and deletes signing-key rows in Duende's persisted-grant store, turning each Key entity
 * into a SerializedKey through DuendeServiceMappers. Lookups and deletes both match on the row's
 * Id and reject a null or empty id before querying. Deletes act on the injected context, which
 * this class never saves.
 */
using Duende.IdentityServer.EntityFramework.DbContexts;
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende
{
    /// <summary>
    /// Represents a new instance of a persistence store for the specific key type.
    /// </summary>
    public class DuendeSerializedKeyRepository : ISerializedKeyRepository
    {
        /// <summary>
        /// Set once in the constructor; a null context fails there rather than on first use.
        /// </summary>
        private PersistedGrantDbContext context;

        /// <summary>
        /// Constructs a new instance of <see cref="DuendeSerializedKeyRepository"/>.
        /// </summary>
        /// <param name="context">The <see cref="PersistedGrantDbContext"/>.</param>
        public DuendeSerializedKeyRepository(PersistedGrantDbContext context)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public async Task<IdentityResult> Delete(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            // Remove only marks the entity as deleted in the change tracker; no SaveChanges
            // follows, so the row stays until this context is saved.
            var key = await context.Keys.FirstOrDefaultAsync(x => x.Id == id);
            if (key != null)
            {
                context.Keys.Remove(key);
            }

            // Success is returned whether or not a key with that Id existed.
            return IdentityResult.Success;
        }

        public async Task<IEnumerable<SerializedKey>> GetAll()
        {
            var all = await context.Keys.ToListAsync();
            var keyList = new List<SerializedKey>();
            foreach (Key ur in all)
            {
                // Static call to the same mapper that GetById reaches through extension syntax.
                keyList.Add(DuendeServiceMappers.ToDuendeService(ur));
            }

            return keyList;
        }

        public async Task<SerializedKey> GetById(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            var key = await context.Keys.FirstOrDefaultAsync(x => x.Id == id);
            if (key == null)
            {
                // A missing key gives null rather than an exception.
                return null;
            }

            return key.ToDuendeService();
        }
    }
}

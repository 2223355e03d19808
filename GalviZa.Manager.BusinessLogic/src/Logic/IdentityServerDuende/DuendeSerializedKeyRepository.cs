/*
 * Reads and removes key records in the Duende persisted-grant database, looking each up by its
 * string Id and converting stored rows to SerializedKey through the ToDuendeService mapping. All
 * methods share the context given to the constructor, and id lookups reject null or empty ids.
 */
using Duende.IdentityServer.EntityFramework.DbContexts;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende
{
    public class DuendeSerializedKeyRepository : ISerializedKeyRepository
    {
        private PersistedGrantDbContext context;

        public DuendeSerializedKeyRepository(PersistedGrantDbContext context)
        {
            // A null context fails here at construction instead of at the first query.
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public async Task<IdentityResult> Delete(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            var result = await this.context.Keys.FirstOrDefaultAsync(x => x.Id == id);
            // A missing id is not an error, because the method reports Success whether or not a
            // row matched.
            if (result != null)
            {
                this.context.Keys.Remove(result);
            }

            return IdentityResult.Success;
        }

        public async Task<IEnumerable<SerializedKey>> GetAll()
        {
            // The whole Keys table is loaded before mapping, so an empty table yields an empty
            // list.
            var result = await this.context.Keys.ToListAsync();
            var response = new List<SerializedKey>();
            foreach (var item in result)
            {
                response.Add(item.ToDuendeService());
            }
            return response;
        }

        public async Task<SerializedKey> GetById(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            var result = await this.context.Keys.FirstOrDefaultAsync(x => x.Id == id);
            // Callers get null, not an exception, when no key has this id.
            if (result == null)
            {
                return null;
            }
            return result.ToDuendeService();
        }
    }
}

/*
 * Reads and removes signing keys stored in the persisted-grant DbContext. Delete only marks the
 * row for removal on the context's change tracker and returns success at once, so the key stays in
 * the database until the caller saves the context. The two read methods query the database
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Duende.IdentityServer.EntityFramework.DbContexts;
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Interfaces;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServer
{
    public class SigningKeyRepository : IRepository<Key, string>
    {
        private PersistedGrantDbContext context;

        public SigningKeyRepository(PersistedGrantDbContext context)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }
        public Task<IdentityResult> Add(Key entity)
        {
            throw new NotImplementedException();
        }

        public Task<int> Count()
        {
            throw new NotImplementedException();
        }

        public Task<IdentityResult> Delete(Key entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // If the entity is not yet tracked, Remove attaches it and marks it deleted, so a key
            // that was loaded through another context can still be removed here.
            this.context.Keys.Remove(entity);
            return Task.FromResult(IdentityResult.Success);
        }

        public async Task<IEnumerable<Key>> GetAll()
        {
            // Loads every stored key into a list.
            return await this.context.Keys
               .ToListAsync();
        }

        public async Task<Key> GetByKey(string keyId)
        {
            // The comparison runs in the database; when no key has that Id, the result is null.
            return await this.context.Keys.FirstOrDefaultAsync(x => x.Id == keyId);
        }

        public Task<IdentityResult> Update(Key entity)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Stores and looks up relying-party records in the configuration DbContext. Add, Delete and Update
 * only stage changes on the context's change tracker and return an already completed success
 * result, so nothing reaches the database until the caller saves the context. Lookups load each
 * relying party together with its claim mapping, and link a relying party to a client by matching
 * its Realm to the client's ClientId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using Cydetra.WsFederation.EntityFramework.Entities;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServer
{
    public class RelyingPartyRepository : IRelyingPartyRepository, IRepository<RelyingParty, string>
    {
        /// <summary>
        /// Shared by every method; staged changes stay pending on this context until it is saved
        /// elsewhere.
        /// </summary>
        private readonly AllConfigurationDbContext context;
        public RelyingPartyRepository(AllConfigurationDbContext context)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }
        public Task<IdentityResult> Add(RelyingParty entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            this.context.RelyingParties.Add(entity);
            return Task.FromResult(IdentityResult.Success);
        }
        public Task<IdentityResult> Delete(RelyingParty entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            this.context.RelyingParties.Remove(entity);
            return Task.FromResult(IdentityResult.Success);
        }
        public Task<IdentityResult> Update(RelyingParty entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            // Attach starts tracking a detached entity, and Update then marks it modified, so all
            // of its columns are written on the next save.
            this.context.RelyingParties.Attach(entity);
            this.context.RelyingParties.Update(entity);
            return Task.FromResult(IdentityResult.Success);
        }
        public Task<IEnumerable<RelyingParty>> Find(System.Linq.Expressions.Expression<Func<RelyingParty, bool>> expression)
        {
            throw new NotImplementedException();
        }
        public async Task<IEnumerable<RelyingParty>> GetAll()
        {
            // Returns every relying party, with its claim mapping loaded, as a materialized list.
            return await this.context.RelyingParties
                .Include(x => x.ClaimMapping)
                .ToListAsync();
        }
        /// <summary>
        /// The key is compared with an extended client's ClientId, not with a relying-party field;
        /// for key "app1", the result is the relying party whose Realm is "app1", but only if an
        /// extended client with ClientId "app1" also exists, otherwise null. The join and filter
        /// run in the database.
        /// </summary>
        public Task<RelyingParty> GetByKey(string key)
        {
            var rps = this.context.RelyingParties.Include(x => x.ClaimMapping);
            var clients = this.context.ExtendedClients;
            var valueList = rps.Join(clients, rp => rp.Realm, c => c.ClientId, (rp, c) => new
            {
                rp = rp,
                c = c
            })
            .Where(h => h.c.ClientId == key);
            return valueList.Select(h => h.rp)
           .FirstOrDefaultAsync();
        }
        public Task<int> Count()
        {
            // Counts every relying-party row in the database.
            return this.context.RelyingParties
                .CountAsync();
        }

        /// <summary>
        /// Returns null when nothing matches; otherwise returns the relying party together with the
        /// matching client's ClientName and the extended client's Id.
        /// </summary>
        public async Task<GetRelyingPartyResult> GetByKeyKeyWithExtendedClient(string key)
        {
            // All relying parties are loaded first, so the joins below run in memory against the
            // client sets.
            var rps = await this.context.RelyingParties.Include(x => x.ClaimMapping).ToListAsync();
            var clients = this.context.Clients;
            var extClients = this.context.ExtendedClients;
            // Realm must equal the extended client's ClientId, which must equal a client's
            // ClientId; the key is matched against the extended client's Id, not its ClientId.
            var valueList = rps.Join(extClients, rp => rp.Realm, ec => ec.ClientId, (a, b) => new { a, b }).Join(clients, rp => rp.b.ClientId, c => c.ClientId, (ec, c) => new { ec, c }).Where(j => j.ec.b.Id == key);
            var value = valueList.Select(j => new GetRelyingPartyResult(j.ec.a, j.c.ClientName, j.ec.b.Id))
           .FirstOrDefault();
            if (value != null)
            {
                // need to attach RelyingParty into the EF context, so that the save succeeds
                context.Attach(value.RelyingParty);
            }
            return value;
        }
    }
}

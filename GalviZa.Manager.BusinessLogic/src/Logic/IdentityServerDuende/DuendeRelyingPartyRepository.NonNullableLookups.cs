/*
 * Looks up WS-Federation relying parties by pairing each one with the extended client whose
 * ClientId equals the party's Realm, always loading its claim mapping. The first two lookups run
 * as one database query and return the parties themselves. The third also pairs with the base
 * client to add its name and the extended client's Id, and passes a found party to the base
 * class's AttachEntity.
 */
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Shared;
using Microsoft.EntityFrameworkCore;
using Duende.IdentityServer.EntityFramework.DbContexts;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydetra.WsFederation.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende
{
    public class DuendeRelyingPartyRepository : RelyingPartyRepositoryBase
    {

        private readonly DuendeAllConfigurationDbContext context;

        public DuendeRelyingPartyRepository(DuendeAllConfigurationDbContext context) : base(context.RelyingParties)
        {
            this.context = context;
        }

        public override Task<RelyingParty> GetByClientId(string key)
        {
            // Inner join: a relying party with no extended client whose ClientId equals its Realm
            // is never returned, so key in effect matches the party's Realm.
            var query = context.RelyingParties
                .Include(x => x.ClaimMapping)
                .Join(
                    context.ExtendedClients,
                    rp => rp.Realm,
                    c => c.ClientId,
                    (rp, c) => new { rp, c })
                .Where(x => x.c.ClientId == key)
                .Select(x => x.rp);

            // Yields null when no pair matches.
            return query.FirstOrDefaultAsync();
        }

        public override async Task<IEnumerable<RelyingParty>> GetClientsById(IEnumerable<string> clientIds)
        {
            return await context.RelyingParties
                .Include(x => x.ClaimMapping)
                .Join(
                    context.ExtendedClients,
                    rp => rp.Realm,
                    c => c.ClientId,
                    (rp, c) => new { rp, c })
                .Where(x => clientIds.Contains(x.c.ClientId))
                .Select(x => x.rp)
                .ToListAsync();
        }

        /// <summary>
        /// Here key is compared with the extended client's Id, not its ClientId.
        /// </summary>
        public override async Task<GetRelyingPartyResult> GetByClientIdWithExtendedClient(string key)
        {
            // Every relying party is read with its claim mapping before any join, so the joins and
            // the Id filter below run in memory over the enumerated ExtendedClients and Clients
            // sets.
            var allRelyingParties = await context.RelyingParties
                .Include(x => x.ClaimMapping)
                .ToListAsync();

            var relyingParty = allRelyingParties
                .Join(
                    context.ExtendedClients,
                    rp => rp.Realm,
                    ec => ec.ClientId,
                    (rp, ec) => new { rp, ec })
                .Join(
                    context.Clients,
                    rpEc => rpEc.ec.ClientId,
                    c => c.ClientId,
                    (rpEc, c) => new { rpEc, c })
                .Where(x => x.rpEc.ec.Id == key)
                .Select(x => new GetRelyingPartyResult(
                    x.rpEc.rp,
                    x.c.ClientName,
                    x.rpEc.ec.Id))
                .FirstOrDefault();

            // AttachEntity is reached only for a found party; a miss returns null.
            if (relyingParty is not null)
                AttachEntity(relyingParty.RelyingParty);

            return relyingParty;
        }
    }
}

/*
 * Same relying-party lookups, written with nullable annotations: one by the extended client's
 * ClientId, a batch over several ClientIds, and one by the extended client's Id that adds the base
 * client's name. Each pairs a party with an extended client through Realm equal to ClientId and
 * loads its claim mapping.
 */
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Shared;
using Microsoft.EntityFrameworkCore;
using Cydetra.WsFederation.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public class DuendeRelyingPartyRepository : RelyingPartyRepositoryBase
{
    private readonly DuendeAllConfigurationDbContext context;
    
    public DuendeRelyingPartyRepository(DuendeAllConfigurationDbContext context)
        : base(context.RelyingParties)
    {
        this.context = context;
    }

    public override Task<RelyingParty?> GetByClientId(string key)
        => context.RelyingParties
        .Include(x => x.ClaimMapping)
        .Join(context.ExtendedClients,
                rp => rp.Realm,
                c => c.ClientId,
                (rp, c) => new { rp, c })
            .Where(j => j.c.ClientId == key)
        .Select(j => j.rp)
        .FirstOrDefaultAsync();

    /// <summary>
    /// EF Core translates clientIds.Contains into a single IN filter, so all parties come back in
    /// one query; when nothing matches, the result is an empty list, not null.
    /// </summary>
    public override async Task<IEnumerable<RelyingParty>?> GetClientsById(IEnumerable<string> clientIds)
    {
        return await context.RelyingParties
            .Include(x => x.ClaimMapping)
            .Join(context.ExtendedClients,
                rp => rp.Realm,
                c => c.ClientId,
                (rp, c) => new { rp, c })
            .Where(j => clientIds.Contains(j.c.ClientId))
            .Select(j => j.rp)
            .ToListAsync();
    }

    public override async Task<GetRelyingPartyResult?> GetByClientIdWithExtendedClient(string key)
    {
        // ToListAsync materialises all parties first, so both joins and the filter on ec.Id run
        // client-side; the second join flattens the pair into rp, ec and c.
        var result = (await context.RelyingParties
            .Include(x => x.ClaimMapping)
            .ToListAsync())
            .Join(context.ExtendedClients,
                    rp => rp.Realm,
                    ec => ec.ClientId,
                    (rp, ec) => new { rp, ec })
            .Join(context.Clients,
                rp => rp.ec.ClientId,
                c => c.ClientId,
                (rp, c) => new { rp.rp, rp.ec, c })
                .Where(j => j.ec.Id == key)
            .Select(j => new GetRelyingPartyResult(j.rp, j.c.ClientName, j.ec.Id))
            .FirstOrDefault();

        // Only a found result's party reaches AttachEntity.
        if (result is not null)
        {
            AttachEntity(result.RelyingParty);
        }

        return result;
    }

}

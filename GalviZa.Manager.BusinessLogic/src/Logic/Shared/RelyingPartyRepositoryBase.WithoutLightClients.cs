/*
 * Wraps an Entity Framework DbSet of relying parties in repository operations. Add, Delete and
 * Update only stage changes in the change tracker and return an already completed Success result,
 * so persisting is left to whoever owns the context. Lookups by client id are left to subclasses,
 * which can call AttachEntity to start tracking entities they obtain.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Cydetra.WsFederation.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Logic.Shared;

public abstract class RelyingPartyRepositoryBase : IRelyingPartyRepository
{
    private readonly DbSet<RelyingParty> relyingParties;

    protected RelyingPartyRepositoryBase(DbSet<RelyingParty> relyingParties)
    {
        this.relyingParties = relyingParties ?? throw new ArgumentNullException(nameof(relyingParties));
    }

    public Task<IdentityResult> Add(RelyingParty entity)
    {
        if (entity == null)
            throw new ArgumentNullException(nameof(entity));

        this.relyingParties.Add(entity);
        return Task.FromResult(IdentityResult.Success);
    }

    public Task<int> Count()
    {
        // Runs a count query against the database, so entities added but not yet saved are not
        // counted.
        return this.relyingParties.CountAsync();
    }

    public Task<IdentityResult> Delete(RelyingParty entity)
    {
        if (entity == null)
            throw new ArgumentNullException(nameof(entity));

        this.relyingParties.Remove(entity);
        return Task.FromResult(IdentityResult.Success);
    }

    /// <summary>
    /// Eager-loads ClaimMapping so callers can read it without another query, and materialises the
    /// list before returning.
    /// </summary>
    public async Task<IEnumerable<RelyingParty>> GetAll()
    {
        return await this.relyingParties
            .Include(x => x.ClaimMapping)
            .ToListAsync();
    }

    public abstract Task<RelyingParty> GetByClientId(string clientId);

    public abstract Task<IEnumerable<RelyingParty>> GetClientsById(IEnumerable<string> clientIds);

    public abstract Task<GetRelyingPartyResult> GetByClientIdWithExtendedClient(string clientId);

    public Task<IdentityResult> Update(RelyingParty entity)
    {
        if (entity == null)
            throw new ArgumentNullException(nameof(entity));

        // Attach followed by Update marks the entity as Modified, so its columns are written on
        // the next save whether or not they changed.
        this.relyingParties.Attach(entity);
        this.relyingParties.Update(entity);
        return Task.FromResult(IdentityResult.Success);
    }

    protected void AttachEntity(RelyingParty entity)
    {
        this.relyingParties.Attach(entity);
    }
}

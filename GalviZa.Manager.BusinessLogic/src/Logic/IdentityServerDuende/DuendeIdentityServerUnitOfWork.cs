/*
 * Gives the configuration repositories and the persisted-grant repositories one shared pair of
 * Entity Framework contexts, then saves and disposes those contexts together. The constructor
 * builds a configuration context and a persisted-grant context and hands one of them to each
 * repository. Repository work stays tracked in those two contexts until Commit saves both,
 * configuration first. Dispose releases both contexts once, so the object should not be used after
 * it is disposed.
 */
using Duende.IdentityServer.EntityFramework.DbContexts;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Shared;
using GalviZa.Manager.BusinessLogic.Repository;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

/// <summary>
/// DuendeIdentityServerUnitOfWork manages the repositories related to the OpenIdProvider
/// </summary>
public class DuendeIdentityServerUnitOfWork : IUnitOfWork, Interfaces.OpenIdProvider.IBaseUnitOfWork, IDisposable
{
    /// <summary>
    /// Created in the constructor and owned by this instance; all repositories except the
    /// serialized-key and persisted-grant ones are built on it, and Dispose releases it.
    /// </summary>
    private readonly DuendeAllConfigurationDbContext extendedConfigurationContext;
    /// <summary>
    /// Shared only by the serialized-key and persisted-grant repositories; saved second in Commit.
    /// </summary>
    private readonly DuendePersistedGrantDbContext persistedGrantDbContext;

    public IIdentityResourceRepository IdentityResourceRepository { get; }

    public ISerializedKeyRepository SerializedKeyRepository { get; }

    public IClientRepository ClientRepository { get; }

    public IApiResourceRepository ApiResourceRepository { get; }

    public IScopesRepository ScopesRepository { get; }

    public IRelyingPartyRepository RelyingPartyRepository { get; }

    public IPersistedGrantRepository PersistedGrantRepository { get; }

    public IServiceProviderRepository ServiceProviderRepository { get; }

    public IIdentityProvidersRepository IdentityProvidersRepository { get; }

    public ICydetraIdentityProvidersRepository CydetraIdentityProvidersRepository { get; }

    /// <summary>
    /// Turns an optimistic-concurrency failure into a failed IdentityResult instead of throwing;
    /// any other exception from either save still propagates to the caller.
    /// </summary>
    public async Task<IdentityResult> Commit()
    {
        try
        {
            // The two saves are separate calls, so if the persisted-grant save below fails, the
            // configuration changes written here have already been saved.
            await extendedConfigurationContext.SaveChangesAsync();
            await persistedGrantDbContext.SaveChangesAsync();
        }
        catch (DbUpdateConcurrencyException)
        {
            // The exception is when the object that is being updated just before the commit was changed so the commit can not be completed.
            // Return a failed identity result
            return IdentityResult.Failed([new() { Description = "Optimistic concurrency failure, object has been modified." }]);
        }

        return IdentityResult.Success;
    }

    private bool disposed;

    /// <summary>
    /// All six arguments are checked before anything is constructed, so a null argument throws
    /// ArgumentNullException before any context exists.
    /// </summary>
    public DuendeIdentityServerUnitOfWork(DbContextOptions<DuendeExtendedConfigurationDbContext> extendedConfigurationOptions, 
        DbContextOptions<PersistedGrantDbContext> operationalOptions, 
        IStoreOptionsFactory<global::Duende.IdentityServer.EntityFramework.Options.OperationalStoreOptions, global::Duende.IdentityServer.EntityFramework.Options.ConfigurationStoreOptions> storeOptions,
        ILogger<DuendeIdentityServerUnitOfWork> logger, ILookupNormalizer normalizer, System.TimeProvider timeProvider)
    {
        ArgumentNullException.ThrowIfNull(extendedConfigurationOptions);
        ArgumentNullException.ThrowIfNull(operationalOptions);
        ArgumentNullException.ThrowIfNull(storeOptions);
        ArgumentNullException.ThrowIfNull(logger);
        ArgumentNullException.ThrowIfNull(normalizer);
        ArgumentNullException.ThrowIfNull(timeProvider);

        // The store-options factory supplies matching configuration and operational options, so
        // each context is built with the store options for its own schema.
        extendedConfigurationContext = new DuendeAllConfigurationDbContext(extendedConfigurationOptions, storeOptions.CreateConfigurationStoreOptions());
        persistedGrantDbContext = new DuendePersistedGrantDbContext(operationalOptions, storeOptions.CreateOperationalStoreOptions());
        // Each repository receives the context instance itself rather than its options, so the
        // changes it tracks are the ones Commit saves.
        IdentityResourceRepository = new DuendeIdentityResourceRepository(extendedConfigurationContext, logger, normalizer, timeProvider);
        SerializedKeyRepository = new DuendeSerializedKeyRepository(persistedGrantDbContext);
        ClientRepository = new DuendeClientRepository(extendedConfigurationContext, logger, normalizer, timeProvider);
        ApiResourceRepository = new DuendeApiResourceRepository(extendedConfigurationContext, logger, normalizer, timeProvider);
        IdentityProvidersRepository = new IdentityProvidersRepository(extendedConfigurationContext, timeProvider);
        RelyingPartyRepository = new DuendeRelyingPartyRepository(extendedConfigurationContext);
        PersistedGrantRepository = new DuendePersistedGrantRepository(persistedGrantDbContext, timeProvider);
        ServiceProviderRepository = new DuendeServiceProviderRepository(extendedConfigurationContext);
        CydetraIdentityProvidersRepository = new CydetraIdentityProvidersRepository(extendedConfigurationContext);
        ScopesRepository = new DuendeScopesRepository(extendedConfigurationContext, logger, normalizer, timeProvider);
    }

    /// <summary>
    /// Ensuring that the context within the DbContext is disposed when this object is disposed
    /// </summary>
    public void Dispose()
    {
        // The argument true is the only value this class ever passes, so the branch that disposes
        // both contexts always runs on the first call.
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// If not already disposed, dispose the context which is within the DbContext
    /// </summary>
    /// <param name="disposing"></param>
    private void Dispose(bool disposing)
    {
        // Makes a second Dispose call a no-op, so the contexts are disposed at most once.
        if (disposed)
        {
            return;
        }
        if (disposing)
        {
            extendedConfigurationContext?.Dispose();
            persistedGrantDbContext?.Dispose();
        }
        disposed = true;
    }
}

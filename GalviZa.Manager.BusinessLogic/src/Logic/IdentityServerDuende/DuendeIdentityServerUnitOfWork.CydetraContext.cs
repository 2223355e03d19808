/*
 * Bundles three stores behind one unit of work: the identity-server configuration store, the
 * operational (persisted grant) store and the Cydetra dynamic-authentication store. The
 * constructor builds one context per store and gives it to every repository that works on that
 * store, so repositories built on the same context share its change tracking. Repository calls
 * only stage changes, and Commit writes them by saving the three contexts one after another. A
 * caller uses the repositories, then calls Commit, then Dispose; after Dispose the repositories
 * still hold the disposed contexts.
 */
using GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Shared;
using GalviZa.Manager.BusinessLogic.Repository;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Duende.IdentityServer.EntityFramework.DbContexts;
using Duende.IdentityServer.EntityFramework.Options;
using System;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende
{
    public class DuendeIdentityServerUnitOfWork : IUnitOfWork
    {
        /// <summary>
        /// Each context is created and owned by this instance and shared by every repository built
        /// on it below; Dispose releases all three.
        /// </summary>
        private readonly DuendeAllConfigurationDbContext extendedConfigurationContext;
        private readonly DuendePersistedGrantDbContext persistedGrantDbContext;
        private readonly CydetraDynamicAuthDbContext cydetraDynamicAuthDbContext;

        public DuendeIdentityServerUnitOfWork(
            DbContextOptions<DuendeExtendedConfigurationDbContext> extendedConfigurationOptions,
            DbContextOptions<PersistedGrantDbContext> operationalOptions,
            DbContextOptions<CydetraDynamicAuthDbContext> cydetraDynamicAuthOptions,
            IStoreOptionsFactory<OperationalStoreOptions, ConfigurationStoreOptions> storeOptions,
            ILogger<DuendeIdentityServerUnitOfWork> logger,
            ILookupNormalizer normalizer,
            TimeProvider timeProvider)
        {
            ArgumentNullException.ThrowIfNull(extendedConfigurationOptions);
            ArgumentNullException.ThrowIfNull(operationalOptions);
            ArgumentNullException.ThrowIfNull(storeOptions);
            ArgumentNullException.ThrowIfNull(logger);
            ArgumentNullException.ThrowIfNull(normalizer);
            ArgumentNullException.ThrowIfNull(timeProvider);

            // The factory turns the injected store options into the Duende configuration and
            // operational store settings, which these contexts take alongside their connection
            // options.
            extendedConfigurationContext = new DuendeAllConfigurationDbContext(
                extendedConfigurationOptions,
                storeOptions.CreateConfigurationStoreOptions()
            );

            persistedGrantDbContext = new DuendePersistedGrantDbContext(
                operationalOptions,
                storeOptions.CreateOperationalStoreOptions()
            );

            cydetraDynamicAuthDbContext = new CydetraDynamicAuthDbContext(cydetraDynamicAuthOptions);

            // Seven repositories, including ScopesRepository below, use
            // extendedConfigurationContext, so their staged edits are all saved by the first
            // SaveChangesAsync in Commit.
            IdentityResourceRepository = new DuendeIdentityResourceRepository(extendedConfigurationContext, logger, normalizer, timeProvider);
            // SerializedKeyRepository and PersistedGrantRepository share persistedGrantDbContext,
            // and the Cydetra repository alone uses cydetraDynamicAuthDbContext.
            SerializedKeyRepository = new DuendeSerializedKeyRepository(persistedGrantDbContext);
            ClientRepository = new DuendeClientRepository(extendedConfigurationContext, logger, normalizer, timeProvider);
            ApiResourceRepository = new DuendeApiResourceRepository(extendedConfigurationContext, logger, normalizer, timeProvider);
            IdentityProvidersRepository = new IdentityProvidersRepository(extendedConfigurationContext, timeProvider);
            RelyingPartyRepository = new DuendeRelyingPartyRepository(extendedConfigurationContext);
            PersistedGrantRepository = new DuendePersistedGrantRepository(persistedGrantDbContext, timeProvider);
            ServiceProviderRepository = new DuendeServiceProviderRepository(extendedConfigurationContext);
            CydetraIdentityProvidersRepository = new CydetraIdentityProvidersRepository(cydetraDynamicAuthDbContext);

            ScopesRepository = new DuendeScopesRepository(extendedConfigurationContext, logger, normalizer, timeProvider);
        }

        public IIdentityResourceRepository IdentityResourceRepository { get; }
        public ISerializedKeyRepository SerializedKeyRepository { get; }
        public IClientRepository ClientRepository { get; }
        public IApiResourceRepository ApiResourceRepository { get; }
        public IScopesRepository ScopesRepository { get; }
        public IRelyingPartyRepository RelyingPartyRepository { get; }
        public IPersistedGrantRepository PersistedGrantRepository { get; }
        public Repository.IServiceProviderRepository ServiceProviderRepository { get; }
        public IIdentityProvidersRepository IdentityProvidersRepository { get; }
        public ICydetraIdentityProvidersRepository CydetraIdentityProvidersRepository { get; }

        public async Task<IdentityResult> Commit()
        {
            try
            {
                // The contexts save in this order, each in its own call, so a failure in a later
                // save does not undo what an earlier save in this method already wrote.
                await extendedConfigurationContext.SaveChangesAsync();
                await persistedGrantDbContext.SaveChangesAsync();
                await cydetraDynamicAuthDbContext.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // Only a concurrency conflict becomes a failed IdentityResult; any other exception
                // from a save propagates to the caller unchanged.
                return IdentityResult.Failed(new IdentityError { Description = "Optimistic concurrency failure, object has been modified." });
            }

            return IdentityResult.Success;
        }

        #region IDisposable

        /// <summary>
        /// Set by the first Dispose so that later calls return at once instead of disposing the
        /// contexts again.
        /// </summary>
        private bool disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            // The contexts are released only on the explicit Dispose path; the repositories keep
            // references to them, so none of them can be used after this point.
            if (disposing)
            {
                extendedConfigurationContext?.Dispose();
                persistedGrantDbContext?.Dispose();
                cydetraDynamicAuthDbContext?.Dispose();
            }

            disposed = true;
        }

        #endregion
    }
}

using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.OpenIdProvider;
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
    /// <summary>
    /// Duende implementation of IdentityServer Unit of Work.
    /// </summary>
    public class DuendeIdentityServerUnitOfWork : IUnitOfWork
    {
        /// <summary>
        /// The unit of work creates and owns these three contexts and disposes them with itself.
        /// Each repository shares one of them, so changes made through several repositories are
        /// saved together by Commit.
        /// </summary>
        private readonly DuendeAllConfigurationDbContext extendedConfigurationContext;
        private readonly DuendePersistedGrantDbContext persistedGrantDbContext;
        private readonly CydetraDynamicAuthDbContext cydetraDynamicAuthDbContext;
        private bool disposed;

        /// <summary>
        /// Gets the identity resource repository.
        /// </summary>
        public IIdentityResourceRepository IdentityResourceRepository { get; }
        /// <summary>
        /// Gets the serialized key repository.
        /// </summary>
        public ISerializedKeyRepository SerializedKeyRepository { get; }
        /// <summary>
        /// Gets the client repository.
        /// </summary>
        public IClientRepository ClientRepository { get; }
        /// <summary>
        /// Gets the API resource repository.
        /// </summary>
        public IApiResourceRepository ApiResourceRepository { get; }
        /// <summary>
        /// Gets the scopes repository.
        /// </summary>
        public IScopesRepository ScopesRepository { get; }
        /// <summary>
        /// Gets the relying party repository.
        /// </summary>
        public IRelyingPartyRepository RelyingPartyRepository { get; }
        /// <summary>
        /// Gets the persisted grant repository.
        /// </summary>
        public IPersistedGrantRepository PersistedGrantRepository { get; }
        /// <summary>
        /// Gets the service provider repository.
        /// </summary>
        public Repository.IServiceProviderRepository ServiceProviderRepository { get; }
        /// <summary>
        /// Gets the identity providers repository.
        /// </summary>
        public IIdentityProvidersRepository IdentityProvidersRepository { get; }

        /// <summary>
        /// Gets the Cydetra Identity providers repository.
        /// </summary>
        public ICydetraIdentityProvidersRepository CydetraIdentityProvidersRepository { get; }

        /// <inheritdoc/>
        public async Task<IdentityResult> Commit()
        {
            try
            {
                // The contexts save one after another. If a later save throws, the earlier
                // SaveChangesAsync calls have already completed and stay written.
                await extendedConfigurationContext.SaveChangesAsync();
                await persistedGrantDbContext.SaveChangesAsync();

                // CYDETRA UoW
                await cydetraDynamicAuthDbContext.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // Only concurrency conflicts become a failed result. Any other exception,
                // including other DbUpdateException types, reaches the caller.
                return IdentityResult.Failed(new IdentityError() { Description = "Optimistic concurrency failure, object has been modified." });
            }

            return IdentityResult.Success;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DuendeIdentityServerUnitOfWork"/> class.
        /// </summary>
        /// <param name="extendedConfigurationOptions">Extended configuration db context options.</param>
        /// <param name="operationalOptions">Operational db context options.</param>
        /// <param name="cydetraDynamicAuthOptions">Cydetra dynamic authentication db context options.</param>
        /// <param name="storeOptions">Store factory so we can respect the store options.</param>
        /// <param name="logger">Unit of work logger.</param>
        /// <param name="normalizer">Lookup normalizer for roles helper.</param>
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

            // Every unit of work builds new contexts, so tracked changes are never shared between
            // two units of work. The store options come from the factory so the contexts follow
            // the configured settings.
            extendedConfigurationContext = new DuendeAllConfigurationDbContext(
                extendedConfigurationOptions,
                storeOptions.CreateConfigurationStoreOptions());

            persistedGrantDbContext = new DuendePersistedGrantDbContext(
                operationalOptions,
                storeOptions.CreateOperationalStoreOptions());

            cydetraDynamicAuthDbContext = new CydetraDynamicAuthDbContext(cydetraDynamicAuthOptions);

            // The identity resource, client, API resource, identity provider, relying party,
            // service provider and scopes repositories share the configuration context. The
            // serialized key and persisted grant repositories share the grant context.
            IdentityResourceRepository = new DuendeIdentityResourceRepository(extendedConfigurationContext, logger, normalizer, timeProvider);
            SerializedKeyRepository = new DuendeSerializedKeyRepository(persistedGrantDbContext);
            ClientRepository = new DuendeClientRepository(extendedConfigurationContext, logger, normalizer, timeProvider);
            ApiResourceRepository = new DuendeApiResourceRepository(extendedConfigurationContext, logger, normalizer, timeProvider);
            IdentityProvidersRepository = new IdentityProvidersRepository(extendedConfigurationContext, timeProvider);
            RelyingPartyRepository = new DuendeRelyingPartyRepository(extendedConfigurationContext);
            PersistedGrantRepository = new DuendePersistedGrantRepository(persistedGrantDbContext, timeProvider);
            ServiceProviderRepository = new DuendeServiceProviderRepository(extendedConfigurationContext);
            // Dynamic authentication providers are the only repository on the third context.
            // Commit saves that context last.
            CydetraIdentityProvidersRepository = new CydetraIdentityProvidersRepository(cydetraDynamicAuthDbContext);
            ScopesRepository = new DuendeScopesRepository(extendedConfigurationContext, logger, normalizer, timeProvider);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Dispose may be called more than once. After the first call, later calls return here
            // without touching the contexts again.
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                extendedConfigurationContext?.Dispose();
                persistedGrantDbContext?.Dispose();
                cydetraDynamicAuthDbContext?.Dispose();
            }

            disposed = true;
        }
    }
}

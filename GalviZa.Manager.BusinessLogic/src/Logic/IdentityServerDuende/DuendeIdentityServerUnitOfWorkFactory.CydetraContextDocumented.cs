using GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Shared;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Duende.IdentityServer.EntityFramework.DbContexts;
using Duende.IdentityServer.EntityFramework.Options;
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende
{
    /// <summary>
    /// Duende IdentityServer unit of work factory.
    /// </summary>
    public class DuendeIdentityServerUnitOfWorkFactory : IUnitOfWorkFactory
    {
        /// <summary>
        /// The factory keeps only options and services, never a context. Each Create call builds
        /// its contexts fresh.
        /// </summary>
        private readonly DbContextOptions<DuendeExtendedConfigurationDbContext> extendedConfigurationContextOptions;
        private readonly DbContextOptions<PersistedGrantDbContext> operationalContext;
        private readonly DbContextOptions<CydetraDynamicAuthDbContext> cydetraDynamicAuthOptions;
        private readonly IStoreOptionsFactory<OperationalStoreOptions, ConfigurationStoreOptions> storeOptions;
        private readonly ILogger<DuendeIdentityServerUnitOfWork> logger;
        private readonly ILookupNormalizer normalizer;
        private readonly TimeProvider timeProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="DuendeIdentityServerUnitOfWorkFactory"/> class.
        /// </summary>
        /// <param name="extendedConfigurationContextOptions">Extended configuration db context options.</param>
        /// <param name="operationalContext">Operational db context options.</param>
        /// <param name="cydetraDynamicAuthOptions">Cydetra dynamic authentication db context options.</param>
        /// <param name="storeOptions">Store factory so we can respect the store options.</param>
        /// <param name="logger">Unit of work logger.</param>
        /// <param name="normalizer">Lookup normalizer for roles helper.</param>
        public DuendeIdentityServerUnitOfWorkFactory(
            DbContextOptions<DuendeExtendedConfigurationDbContext> extendedConfigurationContextOptions,
            DbContextOptions<PersistedGrantDbContext> operationalContext,
            DbContextOptions<CydetraDynamicAuthDbContext> cydetraDynamicAuthOptions,
            IStoreOptionsFactory<OperationalStoreOptions, ConfigurationStoreOptions> storeOptions,
            ILogger<DuendeIdentityServerUnitOfWork> logger,
            ILookupNormalizer normalizer,
            TimeProvider timeProvider)
        {
            // Null dependencies are rejected once, when the factory is built, rather than on every
            // Create call.
            this.extendedConfigurationContextOptions = extendedConfigurationContextOptions ?? throw new ArgumentNullException(nameof(extendedConfigurationContextOptions));
            this.operationalContext = operationalContext ?? throw new ArgumentNullException(nameof(operationalContext));
            this.cydetraDynamicAuthOptions = cydetraDynamicAuthOptions ?? throw new ArgumentNullException(nameof(cydetraDynamicAuthOptions));
            this.storeOptions = storeOptions ?? throw new ArgumentNullException(nameof(storeOptions));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
            this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        }

        /// <inheritdoc/>
        public IUnitOfWork Create()
        {
            // Every call returns a new unit of work holding three open database contexts. The
            // caller owns it and should dispose it when finished, because the factory keeps no
            // reference to it.
            return new DuendeIdentityServerUnitOfWork(
                this.extendedConfigurationContextOptions,
                this.operationalContext,
                this.cydetraDynamicAuthOptions,
                this.storeOptions,
                this.logger,
                this.normalizer,
                this.timeProvider);
        }
    }
}

/*
 * Keeps the connection options, store settings and services a DuendeIdentityServerUnitOfWork
 * needs, checked once at construction, and builds a new unit of work from them on each Create
 * call. Only these inputs are shared between the units of work it creates, so each one opens its
 * own three contexts with their own change tracking.
 */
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
    public class DuendeIdentityServerUnitOfWorkFactory : IUnitOfWorkFactory
    {
        /// <summary>
        /// Options for each of the three contexts are kept rather than the contexts themselves, so
        /// every Create call gets fresh contexts.
        /// </summary>
        private readonly DbContextOptions<DuendeExtendedConfigurationDbContext>
            extendedConfigurationContextOptions;

        private readonly DbContextOptions<
                PersistedGrantDbContext>
            operationalContext;

        private readonly DbContextOptions<CydetraDynamicAuthDbContext>
            cydetraDynamicAuthOptions;

        /// <summary>
        /// Passed on unchanged; the unit of work calls it to produce the configuration and
        /// operational store settings for its contexts.
        /// </summary>
        private readonly IStoreOptionsFactory<OperationalStoreOptions, ConfigurationStoreOptions>
            storeOptions;

        /// <summary>
        /// The logger is typed for the unit of work, not for this factory, because it is handed on
        /// to the repositories the unit of work creates.
        /// </summary>
        private readonly ILogger<DuendeIdentityServerUnitOfWork>
            logger;

        private readonly ILookupNormalizer
            normalizer;

        private readonly
            TimeProvider timeProvider;


        public DuendeIdentityServerUnitOfWorkFactory(
            DbContextOptions<DuendeExtendedConfigurationDbContext>
                extendedConfigurationContextOptions,
            DbContextOptions<PersistedGrantDbContext>
                operationalContext,
            DbContextOptions<CydetraDynamicAuthDbContext>
                cydetraDynamicAuthOptions,
            IStoreOptionsFactory<OperationalStoreOptions, ConfigurationStoreOptions>
                storeOptions,
            ILogger<DuendeIdentityServerUnitOfWork> logger,
            ILookupNormalizer normalizer,
            TimeProvider timeProvider)
        {
            // Each dependency is rejected when null, so a missing registration fails when the
            // factory is built rather than on the first Create call.
            if (extendedConfigurationContextOptions is null)
            {
                throw new ArgumentNullException(nameof(extendedConfigurationContextOptions));
            }

            if (operationalContext is null)
            {
                throw new ArgumentNullException(nameof(operationalContext));
            }

            if (cydetraDynamicAuthOptions is null)
            {
                throw new ArgumentNullException(nameof(cydetraDynamicAuthOptions));
            }

            if (storeOptions is null)
            {
                throw new ArgumentNullException(nameof(storeOptions));
            }

            if (logger is null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (normalizer is null)
            {
                throw new ArgumentNullException(nameof(normalizer));
            }

            this.extendedConfigurationContextOptions = extendedConfigurationContextOptions;
            this.operationalContext = operationalContext;
            this.cydetraDynamicAuthOptions = cydetraDynamicAuthOptions;
            this.storeOptions = storeOptions;
            this.logger = logger;
            this.normalizer = normalizer;
            // timeProvider is checked with a throw expression, which has the same effect as the
            // explicit checks above.
            this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        }


        /// <summary>
        /// Each call returns a separate unit of work that this factory keeps no reference to, so
        /// the caller owns it and is responsible for committing and disposing it.
        /// </summary>
        public IUnitOfWork Create()
        {
            return new DuendeIdentityServerUnitOfWork(extendedConfigurationContextOptions, operationalContext,
                cydetraDynamicAuthOptions, storeOptions, logger, normalizer, timeProvider);
        }
    }
}

/*
 * Creates identity-server units of work from database options for the extended configuration store
 * and the persisted-grant store, plus the store options, a logger, a lookup normalizer and a time
 * provider. The constructor rejects a null for any of the six dependencies and keeps them. Create
 * passes them unchanged to a new DuendeIdentityServerUnitOfWork. The factory holds only these
 * settings and services, so Create can be called any number of times.
 */
using System;
using Duende.IdentityServer.EntityFramework.Options;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Shared;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public class DuendeIdentityServerUnitOfWorkFactory : IUnitOfWorkFactory
{
    private readonly DbContextOptions<DuendeExtendedConfigurationDbContext> extendedConfigurationContextOptions;
    private readonly DbContextOptions<global::Duende.IdentityServer.EntityFramework.DbContexts.PersistedGrantDbContext> operationalContext;
    private readonly IStoreOptionsFactory<OperationalStoreOptions, global::Duende.IdentityServer.EntityFramework.Options.ConfigurationStoreOptions> storeOptions;
    private readonly ILogger<DuendeIdentityServerUnitOfWork> logger;
    private readonly ILookupNormalizer normalizer;
    private readonly TimeProvider timeProvider;

    public DuendeIdentityServerUnitOfWorkFactory(
        DbContextOptions<DuendeExtendedConfigurationDbContext> extendedConfigurationContextOptions,
        DbContextOptions<global::Duende.IdentityServer.EntityFramework.DbContexts.PersistedGrantDbContext> operationalContext,
        IStoreOptionsFactory<OperationalStoreOptions, global::Duende.IdentityServer.EntityFramework.Options.ConfigurationStoreOptions> storeOptions,
        ILogger<DuendeIdentityServerUnitOfWork> logger,
        ILookupNormalizer normalizer,
        TimeProvider timeProvider)
    {
        // All six arguments are checked, with timeProvider checked inline at its assignment, so
        // Create never hands a null dependency to a unit of work.
        if (extendedConfigurationContextOptions == null)
        {
            throw new ArgumentNullException(nameof(extendedConfigurationContextOptions));
        }

        if (operationalContext == null)
        {
            throw new ArgumentNullException(nameof(operationalContext));
        }

        if (storeOptions == null)
        {
            throw new ArgumentNullException(nameof(storeOptions));
        }

        if (logger == null)
        {
            throw new ArgumentNullException(nameof(logger));
        }

        if (normalizer == null)
        {
            throw new ArgumentNullException(nameof(normalizer));
        }

        this.extendedConfigurationContextOptions = extendedConfigurationContextOptions;
        this.operationalContext = operationalContext;
        this.storeOptions = storeOptions;
        this.logger = logger;
        this.normalizer = normalizer;
        this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }

    /// <summary>
    /// Each call builds a new unit of work, but every instance gets the same option objects,
    /// logger, normalizer and time provider held by this factory.
    /// </summary>
    public IUnitOfWork Create()
    {
        return new DuendeIdentityServerUnitOfWork(
            this.extendedConfigurationContextOptions,
            this.operationalContext,
            this.storeOptions,
            this.logger,
            this.normalizer,
            this.timeProvider);
    }
}

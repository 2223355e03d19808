using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Repository;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using Microsoft.AspNetCore.Identity;
using Duende.IdentityServer.EntityFramework.Options;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

/// <summary>
/// Builds a fresh context and set of repositories for every unit of work from Create, so units of
/// work never share them.
/// </summary>
public class DuendeImportTransactionManagerFactory : IImportTransactionUnitOfWorkFactory
{
    private readonly DbContextOptions<DuendeExtendedConfigurationDbContext> allConfigurationOptions;
    private readonly ConfigurationStoreOptions storeOptions;
    private readonly ILookupNormalizer normalizer;
    private readonly ILogger<DuendeImportTransactionManagerFactory> logger;
    private readonly TimeProvider timeProvider;

    public DuendeImportTransactionManagerFactory(
        DbContextOptions<DuendeExtendedConfigurationDbContext> allConfigurationOptions,
        ConfigurationStoreOptions storeOptions,
        ILookupNormalizer normalizer,
        ILogger<DuendeImportTransactionManagerFactory> logger,
        TimeProvider timeProvider)
    {
        ArgumentNullException.ThrowIfNull(allConfigurationOptions);
        ArgumentNullException.ThrowIfNull(storeOptions);
        ArgumentNullException.ThrowIfNull(normalizer);
        ArgumentNullException.ThrowIfNull(logger);
        ArgumentNullException.ThrowIfNull(timeProvider);

        this.allConfigurationOptions = allConfigurationOptions;
        this.storeOptions = storeOptions;
        this.normalizer = normalizer;
        this.logger = logger;
        this.timeProvider = timeProvider;
    }

    /// <summary>
    /// Each call builds a new context with its own repositories and opens a new transaction on it;
    /// disposing the returned unit of work disposes that context only.
    /// </summary>
    public IImportTransactionUnitOfWork Create()
    {
        // All repositories below receive this same context, which is what lets one transaction
        // span clients, resources, relying parties and service providers.
        var context = new DuendeAllConfigurationDbContext(allConfigurationOptions, storeOptions);

        return new DuendeImportTransactionUnitOfWork(
            context,
            new DuendeClientRepository(context, logger, normalizer, timeProvider),
            new DuendeApiResourceRepository(context, logger, normalizer, timeProvider),
            new DuendeIdentityResourceRepository(context, logger, normalizer, timeProvider),
            new DuendeRelyingPartyRepository(context),
            new DuendeServiceProviderRepository(context));
    }
}

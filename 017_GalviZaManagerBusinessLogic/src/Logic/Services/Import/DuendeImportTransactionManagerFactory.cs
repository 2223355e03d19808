using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Repository;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using Microsoft.AspNetCore.Identity;
using Duende.IdentityServer.EntityFramework.Options;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

/// <summary>
/// Builds one context and one set of repositories at construction; every unit of work from Create
/// shares them.
/// </summary>
public class DuendeImportTransactionManagerFactory : IImportTransactionUnitOfWorkFactory
{
    private readonly DuendeAllConfigurationDbContext duendeAllConfigurationDbContext;
    private readonly IClientRepository clientRepository;
    private readonly IApiResourceRepository apiResourceRepository;                                  
    private readonly IIdentityResourceRepository identityResourceRepository;
    private readonly IRelyingPartyRepository relyingPartyRepository;
    private readonly IServiceProviderRepository serviceProviderRepository;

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
        
        // All repositories below receive this same context, which is what lets one transaction
        // span clients, resources, relying parties and service providers.
        duendeAllConfigurationDbContext = new DuendeAllConfigurationDbContext(allConfigurationOptions, storeOptions);

        clientRepository = new DuendeClientRepository(duendeAllConfigurationDbContext, logger, normalizer, timeProvider);
        apiResourceRepository = new DuendeApiResourceRepository(duendeAllConfigurationDbContext, logger, normalizer, timeProvider);
        identityResourceRepository = new DuendeIdentityResourceRepository(duendeAllConfigurationDbContext, logger, normalizer, timeProvider);
        relyingPartyRepository = new DuendeRelyingPartyRepository(duendeAllConfigurationDbContext);
        serviceProviderRepository = new DuendeServiceProviderRepository(duendeAllConfigurationDbContext);
    }

    /// <summary>
    /// Each call opens a new transaction on the shared context, and disposing the returned unit of
    /// work disposes that context, so a second Create after the first is disposed works against a
    /// disposed context.
    /// </summary>
    public IImportTransactionUnitOfWork Create()
    {
        return new DuendeImportTransactionUnitOfWork(
            duendeAllConfigurationDbContext,
            clientRepository,
            apiResourceRepository,
            identityResourceRepository,
            relyingPartyRepository,
            serviceProviderRepository);
    }
}

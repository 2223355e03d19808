using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using Duende.IdentityServer.EntityFramework.Options;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Repository;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

/// <summary>
/// Every unit of work from Create gets a context and a set of repositories of its own, so units of
/// work never share them.
/// </summary>
public class DuendeImportTransactionManagerFactory: IImportTransactionUnitOfWorkFactory
{
	private readonly DbContextOptions<DuendeExtendedConfigurationDbContext> allConfigurationOptions;
	private readonly ConfigurationStoreOptions storeOptions;
	private readonly ILookupNormalizer normalizer;
	private readonly ILogger<DuendeImportTransactionManagerFactory> logger;
	private readonly TimeProvider timeProvider;
	
	public DuendeImportTransactionManagerFactory(DbContextOptions<DuendeExtendedConfigurationDbContext> allConfigurationOptions, ConfigurationStoreOptions storeOptions, ILookupNormalizer normalizer, ILogger<DuendeImportTransactionManagerFactory> logger, TimeProvider timeProvider)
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
	/// Each call builds a new context and opens a new transaction on it; disposing a unit of work
	/// disposes that context only.
	/// </summary>
	public IImportTransactionUnitOfWork Create()
      {
		    // All five repositories get this same context, which lets one transaction cover
		    // client, resource, relying-party and service-provider changes.
		    var duendeAllConfigurationDbContext = new DuendeAllConfigurationDbContext(allConfigurationOptions, storeOptions);
      	return new DuendeImportTransactionUnitOfWork(duendeAllConfigurationDbContext, new DuendeClientRepository(duendeAllConfigurationDbContext, logger, normalizer, timeProvider), new DuendeApiResourceRepository(duendeAllConfigurationDbContext, logger, normalizer, timeProvider), new DuendeIdentityResourceRepository(duendeAllConfigurationDbContext, logger, normalizer, timeProvider), new DuendeRelyingPartyRepository(duendeAllConfigurationDbContext), new DuendeServiceProviderRepository(duendeAllConfigurationDbContext));
      }
}

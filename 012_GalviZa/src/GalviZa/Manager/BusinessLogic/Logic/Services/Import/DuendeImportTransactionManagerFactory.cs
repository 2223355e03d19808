using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using Duende.IdentityServer.EntityFramework.Options;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Repository;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

/// <summary>
/// One context and one set of repositories are built per factory, so every unit of work it creates
/// shares the same context.
/// </summary>
public class DuendeImportTransactionManagerFactory: IImportTransactionUnitOfWorkFactory
{
	private readonly DuendeAllConfigurationDbContext duendeAllConfigurationDbContext;
	private readonly IClientRepository clientRepository;
	private readonly IApiResourceRepository apiResourceRepository;
	private readonly IIdentityResourceRepository identityResourceRepository;
	private readonly IRelyingPartyRepository relyingPartyRepository;
	private readonly IServiceProviderRepository serviceProviderRepository;
	
	public DuendeImportTransactionManagerFactory(DbContextOptions<DuendeExtendedConfigurationDbContext> allConfigurationOptions, ConfigurationStoreOptions storeOptions, ILookupNormalizer normalizer, ILogger<DuendeImportTransactionManagerFactory> logger, TimeProvider timeProvider)
	{
            ArgumentNullException.ThrowIfNull(allConfigurationOptions);
            ArgumentNullException.ThrowIfNull(storeOptions);
            ArgumentNullException.ThrowIfNull(normalizer);
            ArgumentNullException.ThrowIfNull(logger);
            ArgumentNullException.ThrowIfNull(timeProvider);
            
		    // All five repositories get this same context, which lets one transaction cover
		    // client, resource, relying-party and service-provider changes.
		    duendeAllConfigurationDbContext = new DuendeAllConfigurationDbContext(allConfigurationOptions, storeOptions);
      		clientRepository = new DuendeClientRepository(duendeAllConfigurationDbContext, logger, normalizer, timeProvider);
      		apiResourceRepository = new DuendeApiResourceRepository(duendeAllConfigurationDbContext, logger, normalizer, timeProvider);
      		identityResourceRepository = new DuendeIdentityResourceRepository(duendeAllConfigurationDbContext, logger, normalizer, timeProvider);
      		relyingPartyRepository = new DuendeRelyingPartyRepository(duendeAllConfigurationDbContext);
      		serviceProviderRepository = new DuendeServiceProviderRepository(duendeAllConfigurationDbContext);
	}
	
	/// <summary>
	/// Each call opens a new transaction on the shared context; disposing a unit of work also
	/// disposes that context, so a second Create afterwards fails.
	/// </summary>
	public IImportTransactionUnitOfWork Create()
      {
      	return new DuendeImportTransactionUnitOfWork(duendeAllConfigurationDbContext, clientRepository, apiResourceRepository, identityResourceRepository, relyingPartyRepository, serviceProviderRepository);
      }
}

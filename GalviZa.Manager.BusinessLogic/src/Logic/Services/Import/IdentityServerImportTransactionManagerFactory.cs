/*
 * Creates import units of work over one configuration context and one GalviZa context, both built
 * once in the constructor. Each repository receives the context for its own store, and Create
 * wraps both contexts and all six repositories in a new unit of work, which opens a transaction on
 * each context.
 */
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Identity;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
using IdentityServer4.EntityFramework.Options;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    /// <summary>
    /// Builds one configuration context and one GalviZa context, together with repositories
    /// bound to them. Every unit of work returned by Create therefore shares these same context
    /// instances.
    /// </summary>
    public class
        IdentityServerImportTransactionManagerFactory : IImportTransactionUnitOfWorkFactory
    {
        private readonly IdentityServerAllConfigurationDbContext allConfigurationDbContext;
        private readonly GalviZaDbContext galviZaDbContext;
        private readonly IClientRepository clientRepository;
        private readonly IApiResourceRepository apiResourceRepository;
        private readonly IIdentityResourceRepository identityResourceRepository;
        private readonly IRelyingPartyRepository relyingPartyRepository;
        private readonly IServiceProviderRepository serviceProviderRepository;
        private readonly IGalviZaClaimTypeRepository claimTypeRepository;

        public IdentityServerImportTransactionManagerFactory(
            DbContextOptions<IdentityServerExtendedConfigurationDbContext> allConfigurationOptions,
            DbContextOptions<GalviZaDbContext> dbContextOptions,
            ConfigurationStoreOptions storeOptions, ILookupNormalizer normalizer,
            ILogger<IdentityServerImportTransactionManagerFactory> logger, ISystemClock systemClock)
        {
            // The options are typed for the extended configuration context but are used to build
            // the all-configuration context that every IdentityServer repository here shares.
            allConfigurationDbContext = new IdentityServerAllConfigurationDbContext(allConfigurationOptions, storeOptions);
            clientRepository = new IdentityServerClientRepository(allConfigurationDbContext, logger, normalizer, systemClock);
            apiResourceRepository =
                new IdentityServerApiResourceRepository(allConfigurationDbContext, logger, normalizer, systemClock);
            identityResourceRepository = new IdentityServerIdentityResourceRepository(allConfigurationDbContext, logger,
                normalizer, systemClock);
            relyingPartyRepository = new IdentityServerRelyingPartyRepository(allConfigurationDbContext);
            serviceProviderRepository = new IdentityServerServiceProviderRepository(allConfigurationDbContext);

            // The claim-type repository is the only one on the GalviZa context, so its writes fall
            // under the unit of work's second transaction.
            galviZaDbContext = new GalviZaDbContext(dbContextOptions);
            claimTypeRepository = new GalviZaClaimTypeRepository(galviZaDbContext, normalizer);
        }
        /// <summary>
        /// Each returned unit of work begins a transaction on both shared contexts and disposes
        /// them when it is disposed. The contexts therefore serve only until the first returned
        /// unit of work is disposed, and a second Create before that begins another transaction on
        /// the same contexts.
        /// </summary>
        public IImportTransactionUnitOfWork Create()
        {
            var identityServerImportTransactionUnitOfWork = new IdentityServerImportTransactionUnitOfWork(allConfigurationDbContext, galviZaDbContext, clientRepository, apiResourceRepository, identityResourceRepository, relyingPartyRepository, serviceProviderRepository, claimTypeRepository);

            return identityServerImportTransactionUnitOfWork;
        }
    }
}

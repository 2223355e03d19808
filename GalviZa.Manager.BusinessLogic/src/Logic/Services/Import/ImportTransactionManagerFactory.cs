/*
 * Builds one unit-of-work source for configuration imports. The constructor creates one
 * configuration context and one GalviZa context, then builds each repository over one of them.
 * Create wraps those same context and repository instances in a new ImportTransactionUnitOfWork on
 * every call. Only the claim type repository works on the GalviZa context; all the others share
 * the configuration context.
 */
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Logic.Identity;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using Duende.IdentityServer.EntityFramework.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Identity;
using Duende.IdentityServer.EntityFramework.Options;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    /// <summary>
    /// Import Transaction Factory class.
    /// </summary>
    public class ImportTransactionManagerFactory : IImportTransactionUnitOfWorkFactory
    {
        /// <summary>
        /// Created once in the constructor and passed to nine of the repositories, so they all
        /// track and save through this one context.
        /// </summary>
        private readonly AllConfigurationDbContext allConfigurationDbContext;
        private readonly GalviZaDbContext galviZaDbContext;
        private readonly IRepository<Client, string> clientRepository;
        private readonly IExtendedClientRepository extendedClientRepository;
        private readonly IExtendedApiResourceRepository extendedApiResourceRepository;
        private readonly IRepository<ApiResource, string> apiResourceRepository;
        private readonly IExtendedIdentityResourceRepository extendedIdentityResourceRepository;
        private readonly IRepository<IdentityResource, string> identityResourceRepository;
        private readonly IRelyingPartyRepository relyingPartyRepository;
        private readonly IServiceProviderRepository serviceProviderRepository;
        private readonly IGalviZaClaimTypeRepository claimTypeRepository;
        private readonly IRepository<ApiScope, string> apiScopeRepository;

        /// <summary>
        /// Initializes an instance of the <see cref="ImportTransactionManagerFactory"/> class.
        /// </summary>
        public ImportTransactionManagerFactory(
            DbContextOptions<ExtendedConfigurationDbContext> allConfigurationOptions, 
            DbContextOptions<GalviZaDbContext> dbContextOptions, 
            ConfigurationStoreOptions storeOptions, 
            ILookupNormalizer normalizer)
        {
            // Built before the repositories below because each of them takes this context in its
            // constructor.
            allConfigurationDbContext = new AllConfigurationDbContext(allConfigurationOptions, storeOptions);

            clientRepository = new ClientRepository(allConfigurationDbContext);
            extendedClientRepository = new ExtendedClientRepository(allConfigurationDbContext);
            extendedApiResourceRepository = new ExtendedApiResourceRepository(allConfigurationDbContext);
            apiResourceRepository = new ApiResourceRepository(allConfigurationDbContext);
            extendedIdentityResourceRepository = new ExtendedIdentityResourceRepository(allConfigurationDbContext);
            identityResourceRepository = new IdentityResourceRepository(allConfigurationDbContext);
            relyingPartyRepository = new RelyingPartyRepository(allConfigurationDbContext);
            serviceProviderRepository = new ServiceProviderRepository(allConfigurationDbContext);
            apiScopeRepository = new ApiScopeRepository(allConfigurationDbContext);

            // The second context is used only by the claim type repository, together with the
            // lookup normalizer passed in.
            galviZaDbContext = new GalviZaDbContext(dbContextOptions);
            claimTypeRepository = new GalviZaClaimTypeRepository(galviZaDbContext, normalizer);
        }

        /// <summary>
        /// Creates a new instance of the IImportTransactionManager
        /// </summary>
        public IImportTransactionUnitOfWork Create()
        {
            // No new contexts or repositories are made here, so each returned unit of work reuses
            // this factory's instances. Its constructor begins a transaction on both contexts.
            return new ImportTransactionUnitOfWork(
                allConfigurationDbContext,
                galviZaDbContext,
                clientRepository,
                extendedClientRepository,
                extendedApiResourceRepository, 
                apiResourceRepository, 
                extendedIdentityResourceRepository, 
                identityResourceRepository, 
                relyingPartyRepository, 
                serviceProviderRepository, 
                claimTypeRepository, 
                apiScopeRepository);
        }
    }

}

/*
 * Builds the admin UI bootstrap for IdentityServer. The constructor captures the admin UI
 * configuration, normalizer, store factory and all-configuration context, and each read of Create
 * passes them to a new IdentityServerAdminUiBootstrap.
 */
namespace GalviZa.Manager.Hosting
{
    using System;
    using BusinessLogic.Configuration;
    using BusinessLogic.Logic.Bootstrap;
    using BusinessLogic.Logic.Bootstrap.IdentityServer;
    using BusinessLogic.Logic.IdentityServer;
    using Microsoft.AspNetCore.Identity;
    using Cydetra.CustomIdentity.Interfaces;

    public class IdentityServerAdminUIBootstrapFactory : IAdminUIBootstrapFactory
    {
        private IAdminUIConfiguration adminUIConfiguration;
        private ILookupNormalizer normalizer;
        private ISSOStoreFactory storeFactory;
        private IdentityServerAllConfigurationDbContext allConfigurationDbContext;


        /// <summary>
        /// If the configuration, normalizer, store factory or context is null, the constructor
        /// throws ArgumentNullException naming that parameter, so Create never works with a missing
        /// dependency.
        /// </summary>
        public IdentityServerAdminUIBootstrapFactory(IAdminUIConfiguration adminUiConfiguration,
            IPasswordHasher<GalviZa.Identity.GalviZaUser> passwordHasher, ILookupNormalizer normalizer,
            ISSOStoreFactory storeFactory, IdentityServerAllConfigurationDbContext allConfigurationDbContext)
        {
            adminUIConfiguration =
                adminUiConfiguration ?? throw new ArgumentNullException(nameof(adminUiConfiguration));
            this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
            this.storeFactory = storeFactory ?? throw new ArgumentNullException(nameof(storeFactory));
            this.allConfigurationDbContext = allConfigurationDbContext ??
                                             throw new ArgumentNullException(nameof(allConfigurationDbContext));
        }
        

        /// <summary>
        /// This is a property, not a method, yet each get constructs a fresh bootstrap. Two reads
        /// therefore give two separate instances that share the same stored dependencies.
        /// </summary>
        public IAdminUiBootstrap Create
        {
            get
            {
                return new IdentityServerAdminUiBootstrap(allConfigurationDbContext, storeFactory, normalizer, adminUIConfiguration);
            }
        }
    }
}

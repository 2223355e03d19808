/*
 * Builds the OpenID Connect bootstrap for IdentityServer. The constructor null-checks and stores
 * the store factory, all-configuration context, normalizer and admin UI configuration, and each
 * read of Create passes all four to a new IdentityServerOpenIdConnectBootstrap.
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

    public class IdentityServerOpenIdConnectBootstrapFactory : IOpenIdConnectBootstrapFactory
    {
        private ISSOStoreFactory storeFactory;
        private IdentityServerAllConfigurationDbContext allConfigurationDbContext;
        private ILookupNormalizer normalizer;
        private readonly IAdminUIConfiguration adminUiConfiguration;

        /// <summary>
        /// Any null argument throws ArgumentNullException naming that parameter, so every stored
        /// field is non-null once construction succeeds.
        /// </summary>
        public IdentityServerOpenIdConnectBootstrapFactory(ISSOStoreFactory storeFactory,
            IdentityServerAllConfigurationDbContext allConfigurationDbContext, ILookupNormalizer normalizer, IAdminUIConfiguration adminUiConfiguration)
        {
            this.storeFactory = storeFactory ?? throw new ArgumentNullException(nameof(storeFactory));
            this.allConfigurationDbContext = allConfigurationDbContext ??
                                             throw new ArgumentNullException(nameof(allConfigurationDbContext));
            this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
            this.adminUiConfiguration =
                adminUiConfiguration ?? throw new ArgumentNullException(nameof(adminUiConfiguration));
        }


        /// <summary>
        /// Each get builds a new bootstrap instance. A caller that needs a single bootstrap should
        /// read Create once and keep the result.
        /// </summary>
        public IOpenIdConnectBootstrap Create
        {
            get
            {
                return new IdentityServerOpenIdConnectBootstrap(this.storeFactory,
                    this.allConfigurationDbContext, this.normalizer, this.adminUiConfiguration);
            }
        }
    }
}

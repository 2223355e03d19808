/*
 * Builds admin UI bootstrap objects that are backed by the Duende configuration store. The
 * constructor rejects a null value for any of its four dependencies and keeps them. Each read of
 * Create then builds a new DuendeAdminUiBootstrap from those same instances, so every bootstrap
 * from one factory shares a single configuration DbContext and store factory.
 */
using System;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap.IdentityServerDuende;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using Microsoft.AspNetCore.Identity;
using Cydetra.CustomIdentity.Interfaces;

namespace GalviZa.Manager.Hosting
{
    public class DuendeAdminUIBootstrapFactory : IAdminUIBootstrapFactory
    {
        private IAdminUIConfiguration adminUIConfiguration;
        private ILookupNormalizer normalizer;

        private ISSOStoreFactory ssoStoreFactory;
        private readonly DuendeAllConfigurationDbContext allConfigurationDbContext;

        public DuendeAdminUIBootstrapFactory(IAdminUIConfiguration adminUIConfiguration, ILookupNormalizer normalizer, ISSOStoreFactory ssoStoreFactory, DuendeAllConfigurationDbContext allConfigurationDbContext)
        {
            // A missing dependency fails here, when the factory is constructed, instead of later
            // when a bootstrap is built.
            this.adminUIConfiguration = adminUIConfiguration ?? throw new ArgumentNullException(nameof(adminUIConfiguration));
            this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
            this.ssoStoreFactory = ssoStoreFactory ?? throw new ArgumentNullException(nameof(ssoStoreFactory));
            this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
        }

        /// <summary>
        /// Create is a property, but each read returns a fresh object, so a caller that needs one
        /// shared bootstrap should read it only once.
        /// </summary>
        public IAdminUiBootstrap Create => new DuendeAdminUiBootstrap(allConfigurationDbContext, ssoStoreFactory, normalizer, adminUIConfiguration);
    }
}

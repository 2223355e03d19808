/*
 * Holds the services that the IdentityServer admin UI bootstrap needs, all checked for null once
 * at construction. Each read of Create builds a new IdentityServerAdminUiBootstrap over the same
 * identity and configuration context instances. The changes those bootstraps stage therefore land
 * in contexts owned by whoever supplied them, and that owner decides when the changes are saved.
 */
using System;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.Api.Hosting
{
    public class IdentityServerAdminUIBootstrapFactory : IAdminUIBootstrapFactory
    {
        private IAdminUIConfiguration adminUIConfiguration;
        private IPasswordHasher<GalviZaUser> passwordHasher;
        private ILookupNormalizer normalizer;
        private GalviZaDbContext identityContext;
        private IdentityServerAllConfigurationDbContext allConfigurationDbContext;
        private IBootstrapConfigurationStore bootstrapConfigurationStore;

        /// <summary>
        /// Each argument is checked in turn; the first null one throws ArgumentNullException with
        /// its name, before any field is used.
        /// </summary>
        public IdentityServerAdminUIBootstrapFactory(IAdminUIConfiguration adminUiConfiguration, IPasswordHasher<GalviZaUser> passwordHasher, ILookupNormalizer normalizer, GalviZaDbContext identityContext, IdentityServerAllConfigurationDbContext allConfigurationDbContext, IBootstrapConfigurationStore bootstrapConfigurationStore)
        {
            adminUIConfiguration = adminUiConfiguration ?? throw new ArgumentNullException(nameof(adminUiConfiguration));
            this.passwordHasher = passwordHasher ?? throw new ArgumentNullException(nameof(passwordHasher));
            this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
            this.identityContext = identityContext ?? throw new ArgumentNullException(nameof(identityContext));
            this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
            this.bootstrapConfigurationStore = bootstrapConfigurationStore ?? throw new ArgumentNullException(nameof(bootstrapConfigurationStore));
        }

        /// <summary>
        /// Because this is a property, every read returns a fresh bootstrap. The configuration
        /// context is passed before the identity context, so the order must match the
        /// IdentityServerAdminUiBootstrap constructor.
        /// </summary>
        public IAdminUiBootstrap Create => new IdentityServerAdminUiBootstrap(allConfigurationDbContext, identityContext, normalizer, passwordHasher, adminUIConfiguration);
    }
}

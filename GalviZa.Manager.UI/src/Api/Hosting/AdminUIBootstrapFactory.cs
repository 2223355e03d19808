/*
 * Builds the admin UI bootstrap object. The constructor rejects any null dependency, and each read
 * of Create hands the stored configuration, hasher, normalizer and both database contexts to a new
 * AdminUiBootstrap.
 */
using System;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.Api.Hosting
{
    public class AdminUIBootstrapFactory : IAdminUIBootstrapFactory
    {
        private readonly IAdminUIConfiguration adminUIConfiguration;
        private readonly IPasswordHasher<GalviZaUser> passwordHasher;
        private readonly ILookupNormalizer normalizer;
        private readonly GalviZaDbContext identityContext;

        private readonly AllConfigurationDbContext allConfigurationDbContext;

        /// <summary>
        /// Every dependency is checked here, so a missing one throws ArgumentNullException naming
        /// that parameter as soon as the factory is built.
        /// </summary>
        public AdminUIBootstrapFactory(IAdminUIConfiguration adminUiConfiguration,IPasswordHasher<GalviZaUser> passwordHasher, ILookupNormalizer normalizer,
            GalviZaDbContext identityContext, AllConfigurationDbContext allConfigurationDbContext)
        {
            adminUIConfiguration = adminUiConfiguration ?? throw new ArgumentNullException(nameof(adminUiConfiguration));
            this.passwordHasher = passwordHasher ?? throw new ArgumentNullException(nameof(passwordHasher));
            this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
            this.identityContext = identityContext ?? throw new ArgumentNullException(nameof(identityContext));
            this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
        }

        /// <summary>
        /// A new instance is built on every read, so callers reading Create twice get two bootstrap
        /// objects that share the same stored contexts.
        /// </summary>
        public IAdminUiBootstrap Create => new AdminUiBootstrap(allConfigurationDbContext, identityContext, normalizer, passwordHasher, adminUIConfiguration);
    }
}

/*
 * Seeds the identity and configuration stores. The constructor checks its arguments and builds its
 * own database contexts from the injected options. Initialize hands those context instances to
 * three bootstrap steps, runs the steps in a fixed order, and then saves each context. Because
 * Initialize disposes the contexts when it finishes, each instance supports a single call.
 */
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Entities.Options;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
using IdentityServer4.EntityFramework.DbContexts;
using IdentityServer4.EntityFramework.Options;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;

namespace GalviZa.Manager.Api
{
    public class Bootstrap
    {
        private readonly GalviZaDbContext identityContext;
        /// <summary>
        /// Stays null when no base identity options are given; a using statement accepts a null
        /// resource, so Initialize still works in that case.
        /// </summary>
        private readonly IdentityDbContext baseIdentityContext;
        private readonly ConfigurationDbContext configurationContext;
        private readonly ExtendedConfigurationDbContext extendedConfigurationContext;
        private readonly ILookupNormalizer normalizer;
        private readonly IPasswordHasher<GalviZaUser> passwordHasher;
        private readonly IOptions<BetaBootstrapConfiguration> betaOptions;

        public Bootstrap(
            DbContextOptions<GalviZaDbContext> identityContextOptions,
            DbContextOptions<ConfigurationDbContext> configurationOptions,
            DbContextOptions<ExtendedConfigurationDbContext> extendedConfigurationOptions,
            ConfigurationStoreOptions storeOptions,
            OperationalStoreOptions opStoreOptions,
            ILookupNormalizer normalizer,
            IPasswordHasher<GalviZaUser> passwordHasher,
            IOptions<BetaBootstrapConfiguration> betaOptions,
            DbContextOptions<IdentityDbContext> baseIdentityContextOptions = null)
        {
            // The context options and store options are checked before any context is built, so a
            // missing one throws before any context exists.
            if (identityContextOptions == null) throw new ArgumentNullException(nameof(identityContextOptions));
            if (configurationOptions == null) throw new ArgumentNullException(nameof(configurationOptions));
            if (extendedConfigurationOptions == null) throw new ArgumentNullException(nameof(extendedConfigurationOptions));
            if (storeOptions == null) throw new ArgumentNullException(nameof(storeOptions));
            if (opStoreOptions == null) throw new ArgumentNullException(nameof(opStoreOptions));

            this.identityContext = new GalviZaDbContext(identityContextOptions);
            if (baseIdentityContextOptions != null) this.baseIdentityContext = new IdentityDbContext(baseIdentityContextOptions);
            this.configurationContext = new ConfigurationDbContext(configurationOptions, storeOptions);
            this.extendedConfigurationContext = new ExtendedConfigurationDbContext(extendedConfigurationOptions, storeOptions);
            // These services are null-checked as they are stored, which happens after the contexts
            // above have already been created.
            this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
            this.passwordHasher = passwordHasher ?? throw new ArgumentNullException(nameof(passwordHasher));
            this.betaOptions = betaOptions ?? throw new ArgumentNullException(nameof(betaOptions));
        }

        public void Initialize()
        {
            // Every context is disposed when this block ends, so a second call to Initialize would
            // run against disposed contexts.
            using (this.identityContext)
            using (this.baseIdentityContext)
            using (this.configurationContext)
            using (this.extendedConfigurationContext)
            {
                // The three steps receive the same context instances, so the saves at the end
                // cover whatever each step adds.
                var openIdConnectBootstrap = new OpenIdConnectBootstrap(
                    this.identityContext,
                    this.configurationContext,
                    this.extendedConfigurationContext,
                    normalizer);
                var adminUiBootstrap = new AdminUiBootstrap(
                    this.configurationContext,
                    this.extendedConfigurationContext,
                    this.identityContext,
                    normalizer,
                    this.passwordHasher,
                    this.betaOptions);
                var betaBootstrap = new BetaBootstrap(
                    this.configurationContext,
                    this.extendedConfigurationContext,
                    this.normalizer,
                    this.betaOptions);

                // The steps run in this order: OpenID Connect setup first, then the admin UI, then
                // beta.
                openIdConnectBootstrap.Initialize();
                adminUiBootstrap.Initialize();
                betaBootstrap.Initialize();

                // Each SaveChanges call commits separately, so if a later save fails, the earlier
                // ones stay committed.
                this.identityContext.SaveChanges();
                this.configurationContext.SaveChanges();
                this.extendedConfigurationContext.SaveChanges();
            }
        }
    }
}

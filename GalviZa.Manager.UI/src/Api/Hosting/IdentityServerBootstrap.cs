/*
 * Seeds the identity store and the IdentityServer configuration store at startup as one unit. The
 * constructor builds the two step bootstraps from their factories and opens a transaction on each
 * context. Initialize then runs the OpenID Connect step before the admin UI step, saves both
 * contexts and commits both transactions. If any save or commit throws, it rolls both back and
 * rethrows. The constructor must run before Initialize, and Dispose releases the transactions
 * before the contexts.
 */
using System;
using System.Data.Common;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.Api.Hosting
{
    public class IdentityServerBootstrap : IDisposable, IBootstrap
    {
        private readonly GalviZaDbContext identityContext;
        private readonly IdentityServerAllConfigurationDbContext allConfigurationDbContext;
        private readonly ILogger<IdentityServerBootstrap> logger;

        /// <summary>
        /// Both transactions stay open from construction until Initialize commits or rolls them
        /// back.
        /// </summary>
        private readonly IDbContextTransaction allConfigurationTransaction;
        private readonly IDbContextTransaction identityTransaction;
        private readonly IAdminUiBootstrap adminUIBootstrap;
        private readonly IOpenIdConnectBootstrap openIdConnectBootstrap;

        public IdentityServerBootstrap(
            GalviZaDbContext identityContext,
            IdentityServerAllConfigurationDbContext allConfigurationDbContext,
            IAdminUIBootstrapFactory adminUiBootstrapFactory,
            IOpenIdConnectBootstrapFactory openIdConnectBootstrapFactory,
            ILogger<IdentityServerBootstrap> logger)
        {
            this.identityContext = identityContext ?? throw new ArgumentNullException(nameof(identityContext));
            this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            if (adminUiBootstrapFactory == null) throw new ArgumentNullException(nameof(adminUiBootstrapFactory));
            if (openIdConnectBootstrapFactory == null) throw new ArgumentNullException(nameof(openIdConnectBootstrapFactory));

            adminUIBootstrap = adminUiBootstrapFactory.Create;
            openIdConnectBootstrap = openIdConnectBootstrapFactory.Create;

            // The transactions are opened here so that everything saved later in Initialize falls
            // inside them; the configuration transaction is opened first.
            allConfigurationTransaction = this.allConfigurationDbContext.Database.BeginTransaction();
            identityTransaction = this.identityContext.Database.BeginTransaction();
        }

        public void Initialize()
        {
            // The using blocks dispose both contexts when Initialize returns or throws, so an
            // instance can run Initialize only once.
            using (identityContext)
            using (allConfigurationDbContext)
            {
                // Admin Identity 
                openIdConnectBootstrap.Initialize();
                // Admin UI
                adminUIBootstrap.Initialize();

                // Both contexts are saved before either transaction commits, so a failed save
                // leaves neither transaction committed.
                try
                {
                    identityContext.SaveChanges();
                    allConfigurationDbContext.SaveChanges();

                    // The identity transaction commits before the configuration transaction.
                    identityTransaction.Commit();
                    allConfigurationTransaction.Commit();
                }
                catch (Exception e)
                {
                    logger.LogError("Bootstrap Failed - Rolling Back");
                    // Both transactions are rolled back before the exception is rethrown with its
                    // original stack.
                    identityTransaction.Rollback();
                    allConfigurationTransaction.Rollback();
                    logger.LogError(e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// If Initialize ran, its using blocks have already disposed the contexts; these calls
        /// cover the case where Initialize was never called.
        /// </summary>
        public void Dispose()
        {
            identityTransaction.Dispose();
            allConfigurationTransaction.Dispose();
            identityContext.Dispose();
            allConfigurationDbContext.Dispose();
        }
    }
}

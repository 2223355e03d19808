/*
 * Seeds the identity and configuration databases in one coordinated step. The constructor gets the
 * admin UI and OpenID Connect bootstrap objects from their factories and opens a transaction on
 * each context, so the SaveChanges calls in Initialize run inside those transactions. Initialize
 * commits identity first and configuration second, rolls back what it still can on failure, and
 * disposes both contexts when it finishes.
 */
using System;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.Api.Hosting
{
    public class Bootstrap : IDisposable
    {
        private readonly GalviZaDbContext identityContext;
        private readonly AllConfigurationDbContext allConfigurationDbContext;
        private readonly ILogger<Bootstrap> logger;

        private readonly IDbContextTransaction allConfigurationTransaction;
        private readonly IDbContextTransaction identityTransaction;

        private readonly IAdminUiBootstrap adminUIBootstrap;
        private readonly IOpenIdConnectBootstrap openIdConnectBootstrap;

        /// <summary>
        /// Both transactions are begun here, configuration first, so they are already open before
        /// Initialize saves anything; each factory's Create is read once, so the bootstrap objects
        /// stay fixed for this instance.
        /// </summary>
        public Bootstrap(GalviZaDbContext identityContext, AllConfigurationDbContext allConfigurationDbContext, IAdminUIBootstrapFactory adminUiBootstrapFactory, IOpenIdConnectBootstrapFactory openIdConnectBootstrapFactory, ILogger<Bootstrap> logger)
        {
            this.identityContext = identityContext ?? throw new ArgumentNullException(nameof(identityContext));
            this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            if (adminUiBootstrapFactory == null)
                throw new ArgumentNullException(nameof(adminUiBootstrapFactory));

            if(openIdConnectBootstrapFactory == null)
                throw new ArgumentNullException(nameof(openIdConnectBootstrapFactory));

            adminUIBootstrap = adminUiBootstrapFactory.Create;
            openIdConnectBootstrap = openIdConnectBootstrapFactory.Create;

            allConfigurationTransaction = allConfigurationDbContext.Database.BeginTransaction();
            identityTransaction = identityContext.Database.BeginTransaction();
        }

        /// <summary>
        /// Call this at most once: the using blocks dispose both contexts on exit, whether or not
        /// saving succeeded, so a second call would work against disposed contexts.
        /// </summary>
        public void Initialize()
        {
            using (identityContext)
            using (allConfigurationDbContext)
            {
                openIdConnectBootstrap.Initialize();
                adminUIBootstrap.Initialize();

                // Records whether the identity commit went through: if the configuration commit
                // then fails, the identity changes stay in the database and only the configuration
                // transaction is rolled back.
                var identityCommitted = false;
                try
                {
                    identityContext.SaveChanges();
                    allConfigurationDbContext.SaveChanges();

                    // Identity is committed before configuration, so a failure in either
                    // SaveChanges or in the identity commit leaves both databases unchanged.
                    identityTransaction.Commit();
                    identityCommitted = true;
                    allConfigurationTransaction.Commit();
                }
                catch (Exception e)
                {
                    // Any failure in saving or committing rolls back every transaction not yet
                    // committed, logs the message, and rethrows the original exception with its
                    // stack trace.
                    logger.LogError("Bootstrap Failed - Rolling Back");
                    if (!identityCommitted)
                        identityTransaction.Rollback();
                    else
                        logger.LogError("Identity changes were already committed and cannot be rolled back");
                    allConfigurationTransaction.Rollback();

                    logger.LogError(e.Message);

                    throw;
                }
            }
        }

        /// <summary>
        /// Releases the transactions before the contexts that own them.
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

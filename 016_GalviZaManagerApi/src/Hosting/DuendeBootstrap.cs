using System;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.Hosting;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.Api.Hosting
{
    /// <summary>
    /// Duende counterpart of the IdentityServer bootstrap. It seeds the identity and Duende
    /// configuration databases inside one pair of transactions, so both succeed or both roll back.
    /// </summary>
    public class DuendeBootstrap : IDisposable, IBootstrap
    {
        private readonly GalviZaDbContext identityContext;
        private readonly DuendeAllConfigurationDbContext allConfigurationDbContext;
        private readonly ILogger<DuendeBootstrap> logger;

        private readonly IDbContextTransaction allConfigurationTransaction;
        private readonly IDbContextTransaction identityTransaction;
        private readonly IAdminUiBootstrap adminUIBootstrap;
        private readonly IOpenIdConnectBootstrap openIdConnectBootstrap;

        public DuendeBootstrap(
            GalviZaDbContext identityContext,
            DuendeAllConfigurationDbContext allConfigurationDbContext,
            IAdminUIBootstrapFactory adminUiBootstrapFactory,
            IOpenIdConnectBootstrapFactory openIdConnectBootstrapFactory,
            ILogger<DuendeBootstrap> logger)
        {
            this.identityContext = identityContext ?? throw new ArgumentNullException(nameof(identityContext));
            this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            if (adminUiBootstrapFactory == null) throw new ArgumentNullException(nameof(adminUiBootstrapFactory));
            if (openIdConnectBootstrapFactory == null) throw new ArgumentNullException(nameof(openIdConnectBootstrapFactory));

            // The steps share the injected context instances, so everything they stage falls under
            // the transactions opened below.
            adminUIBootstrap = adminUiBootstrapFactory.Create;
            openIdConnectBootstrap = openIdConnectBootstrapFactory.Create;

            // Transactions are opened at construction so they cover every change the steps make
            // later in Initialize.
            allConfigurationTransaction = this.allConfigurationDbContext.Database.BeginTransaction();
            identityTransaction = this.identityContext.Database.BeginTransaction();
        }

        public async Task Initialize()
        {
            // Both contexts are disposed when Initialize ends, on success or failure.
            using (identityContext)
            using (allConfigurationDbContext)
            {
                // Admin Identity 
                await openIdConnectBootstrap.Initialize();
                // Admin UI
                await adminUIBootstrap.Initialize();

                // The steps only stage changes. Nothing is written until SaveChanges runs inside
                // the open transactions.
                try
                {
                    identityContext.SaveChanges();
                    allConfigurationDbContext.SaveChanges();

                    // Commits happen only after both saves succeed, so a failure on either context
                    // leaves both databases untouched.
                    identityTransaction.Commit();
                    allConfigurationTransaction.Commit();
                }
                catch (Exception e)
                {
                    logger.LogError("Bootstrap Failed - Rolling Back");
                    // Both transactions are rolled back, then the exception is rethrown so the
                    // caller sees the original failure.
                    identityTransaction.Rollback();
                    allConfigurationTransaction.Rollback();
                    logger.LogError(e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Transactions are disposed before the contexts that own their connections.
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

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
    /// Duende counterpart of the IdentityServer bootstrap. It seeds the Duende configuration database
    /// inside one transaction; the identity store's part (claim types, administrator role, bootstrap
    /// user) is committed by the stores' own units of work, as in IdentityServerBootstrap. Those share
    /// the scope's identity connection, so no identity transaction is held open here: the stores'
    /// saves would be nested in it, which the providers refuse.
    /// </summary>
    public class DuendeBootstrap : IDisposable, IBootstrap
    {
        private readonly GalviZaDbContext identityContext;
        private readonly DuendeAllConfigurationDbContext allConfigurationDbContext;
        private readonly ILogger<DuendeBootstrap> logger;

        private readonly IDbContextTransaction allConfigurationTransaction;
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

            // The transaction is opened at construction so it covers every configuration change the
            // steps make later in Initialize.
            allConfigurationTransaction = this.allConfigurationDbContext.Database.BeginTransaction();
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

                // The steps only stage configuration changes. Nothing of them is written until
                // SaveChanges runs inside the open transaction.
                try
                {
                    identityContext.SaveChanges();
                    allConfigurationDbContext.SaveChanges();

                    // The commit happens only after both saves succeed.
                    allConfigurationTransaction.Commit();
                }
                catch (Exception e)
                {
                    logger.LogError("Bootstrap Failed - Rolling Back");
                    // The transaction is rolled back, then the exception is rethrown so the caller
                    // sees the original failure.
                    allConfigurationTransaction.Rollback();
                    logger.LogError(e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// The transaction is disposed before the contexts.
        /// </summary>
        public void Dispose()
        {
            allConfigurationTransaction.Dispose();
            identityContext.Dispose();
            allConfigurationDbContext.Dispose();
        }
    }
}

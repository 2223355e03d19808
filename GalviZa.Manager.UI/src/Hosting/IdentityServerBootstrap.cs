namespace GalviZa.Manager.Hosting
{
    using System;
    using System.Threading.Tasks;
    using BusinessLogic.Logic.Bootstrap;
    using BusinessLogic.Logic.IdentityServer;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Storage;
    using Microsoft.Extensions.Logging;

    /// <summary>
    /// Runs the OpenID Connect bootstrap and then the admin UI bootstrap, and saves their work in
    /// one transaction on the all-configuration context. It commits on success and rolls back if
    /// saving or committing fails. Both bootstraps are taken from their factories in the
    /// constructor, and the transaction is opened there too, so all three exist before Initialize
    /// is called.
    /// </summary>
    public class IdentityServerBootstrap : IBootstrap, IDisposable
    {
        private readonly IdentityServerAllConfigurationDbContext allConfigurationDbContext;
        private readonly ILogger<IdentityServerBootstrap> logger;
        private readonly IDbContextTransaction allConfigurationTransaction;
        private readonly IAdminUiBootstrap adminUIBootstrap;
        private readonly IOpenIdConnectBootstrap openIdConnectBootstrap;

        public IdentityServerBootstrap(IdentityServerAllConfigurationDbContext allConfigurationDbContext,
            IAdminUIBootstrapFactory adminUiBootstrapFactory,
            IOpenIdConnectBootstrapFactory openIdConnectBootstrapFactory, ILogger<IdentityServerBootstrap> logger)
        {
            this.allConfigurationDbContext = allConfigurationDbContext ??
                                             throw new ArgumentNullException(nameof(allConfigurationDbContext));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            if (adminUiBootstrapFactory == null)
            {
                throw new ArgumentNullException(nameof(adminUiBootstrapFactory));
            }

            if (openIdConnectBootstrapFactory == null)
            {
                throw new ArgumentNullException(nameof(openIdConnectBootstrapFactory));
            }
            
            this.adminUIBootstrap = adminUiBootstrapFactory.Create;
            this.openIdConnectBootstrap = openIdConnectBootstrapFactory.Create;
            // Beginning the transaction here means an instance holds an open transaction from
            // construction until Initialize commits or rolls it back, or Dispose releases it.
            this.allConfigurationTransaction = allConfigurationDbContext.Database.BeginTransaction();
        }

        public async Task Initialize()
        {
            // The using block disposes the context as soon as Initialize finishes, whether it
            // returns normally or throws.
            using (allConfigurationDbContext)
            {
                // The two bootstraps run one after the other. The second starts only after the
                // first task completes.
                await openIdConnectBootstrap.Initialize();
                await adminUIBootstrap.Initialize();

                try
                {
                    allConfigurationDbContext.SaveChanges();
                    allConfigurationTransaction.Commit();
                }
                catch (Exception ex)
                {
                    // The transaction is rolled back before the exception message is logged. The
                    // bare throw then rethrows the original exception, with its stack trace, so
                    // the caller still sees the failure.
                    logger.LogError("Bootstrap Failed - Rolling Back");
                    allConfigurationTransaction.Rollback();
                    logger.LogError(ex.Message);
                    throw;
                }
            }
        }


        /// <summary>
        /// Releases the transaction before the context whose connection it runs on.
        /// </summary>
        public void Dispose()
        {
            allConfigurationTransaction.Dispose();
            allConfigurationDbContext.Dispose();
        }
    }
}

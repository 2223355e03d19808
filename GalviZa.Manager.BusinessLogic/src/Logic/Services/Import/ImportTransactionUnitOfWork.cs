/*
 * Groups the import repositories with the two database contexts behind them and runs the import
 * inside one database transaction per context. Both transactions begin in the constructor, so any
 * saves made before Commit run inside them. Commit saves the GalviZa context and then the
 * configuration context, and then commits each transaction. If any step throws, it rolls back both
 * transactions and rethrows. The two transactions are separate, so they are committed one after
 * the other, not as one atomic step. Dispose releases the transactions and then the contexts.
 */
using System;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Logic.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    /// <summary>
    /// Import Transaction Manager class.
    /// </summary>
    public class ImportTransactionUnitOfWork : IImportTransactionUnitOfWork, IDisposable
    {
        /// <summary>
        /// Transaction on the configuration context; the field below holds the one on the GalviZa
        /// context.
        /// </summary>
        private readonly IDbContextTransaction identityServerTransaction;
        private readonly IDbContextTransaction identityTransaction;
        private readonly AllConfigurationDbContext allConfigurationDbContext;
        private readonly GalviZaDbContext galviZaDbContext;

        /// <summary>
        /// Initializes an instance of the <see cref="ImportTransactionUnitOfWork"/> class.
        /// </summary>
        public ImportTransactionUnitOfWork(AllConfigurationDbContext allConfigurationDbContext,
            GalviZaDbContext galviZaDbContext,
            IRepository<Client, string> clientRepository,
            IExtendedClientRepository extendedClientRepository,
            IExtendedApiResourceRepository extendedApiResourceRepository,
            IRepository<ApiResource, string> apiResourceRepository,
            IExtendedIdentityResourceRepository extendedIdentityResourceRepository,
            IRepository<IdentityResource, string> identityResourceRepository,
            IRelyingPartyRepository relyingPartyRepository,
            IServiceProviderRepository serviceProviderRepository,
            IGalviZaClaimTypeRepository claimTypeRepository,
            IRepository<ApiScope, string> apiScopeRepository)
        {
            // These null checks run before any transaction is begun, so a null argument throws
            // before either database is touched.
            this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
            this.galviZaDbContext = galviZaDbContext ?? throw new ArgumentNullException(nameof(galviZaDbContext));

            ClientRepository = clientRepository ?? throw new ArgumentNullException(nameof(clientRepository));
            ExtendedClientRepository = extendedClientRepository ?? throw new ArgumentNullException(nameof(extendedClientRepository));
            ExtendedApiResourceRepository = extendedApiResourceRepository ?? throw new ArgumentNullException(nameof(extendedApiResourceRepository));
            ApiResourceRepository = apiResourceRepository ?? throw new ArgumentNullException(nameof(apiResourceRepository));
            ExtendedIdentityResourceRepository = extendedIdentityResourceRepository ?? throw new ArgumentNullException(nameof(extendedIdentityResourceRepository));
            IdentityResourceRepository = identityResourceRepository ?? throw new ArgumentNullException(nameof(identityResourceRepository));
            RelyingPartyRepository = relyingPartyRepository ?? throw new ArgumentNullException(nameof(relyingPartyRepository));
            ServiceProviderRepository = serviceProviderRepository ?? throw new ArgumentNullException(nameof(serviceProviderRepository));
            ClaimTypeRepository = claimTypeRepository ?? throw new ArgumentNullException(nameof(claimTypeRepository));
            ApiScopeRepository = apiScopeRepository ?? throw new ArgumentNullException(nameof(apiScopeRepository));

#pragma warning disable S1133
            // The configuration context's transaction is begun first, then the GalviZa one. Both
            // stay open until Commit or Dispose.
            identityServerTransaction = allConfigurationDbContext.Database.BeginTransaction();           
            identityTransaction = galviZaDbContext.Database.BeginTransaction();
#pragma warning restore S1133
        }

        /// <summary>
        /// Each repository property returns the instance given to the constructor. When built by
        /// the factory, these repositories work on the same two contexts that Commit saves.
        /// </summary>
        public IRepository<Client, string> ClientRepository { get; }

        public IExtendedClientRepository ExtendedClientRepository { get; }

        public IExtendedApiResourceRepository ExtendedApiResourceRepository { get; }
        
        public IRepository<ApiResource, string> ApiResourceRepository { get; }

        public IExtendedIdentityResourceRepository ExtendedIdentityResourceRepository { get; }
        
        public IRepository<IdentityResource, string> IdentityResourceRepository { get; }

        public IRelyingPartyRepository RelyingPartyRepository { get; }

        public IServiceProviderRepository ServiceProviderRepository { get; }

        public IGalviZaClaimTypeRepository ClaimTypeRepository { get; }

        public IRepository<ApiScope, string> ApiScopeRepository { get; }

#pragma warning disable S1133, CA1816 // Dispose methods should call SuppressFinalize
        /// <summary>
        /// Commits all the changes in the operation to the underlying data store.
        /// </summary>
        public void Commit()
        {
            // Both contexts are saved before either transaction is committed. This way a failing
            // save in either context leaves both transactions uncommitted for the rollback below.
            try
            {
                galviZaDbContext.SaveChanges();
                allConfigurationDbContext.SaveChanges();

                identityTransaction.Commit();
                identityServerTransaction.Commit();
            }
            catch (Exception)
            {
                // Both transactions are rolled back, and then the bare throw rethrows the original
                // exception with its stack trace intact.
                identityTransaction.Rollback();
                identityServerTransaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Disposes the <see cref="ImportTransactionUnitOfWork"/>.
        /// </summary>
        public void Dispose()
        {
            // The transactions are disposed before the contexts that created them. Rollback of
            // uncommitted work is left to the transaction's own Dispose.
            identityTransaction.Dispose();
            identityServerTransaction.Dispose();
            galviZaDbContext.Dispose();
            allConfigurationDbContext.Dispose();
        }
    }
#pragma warning restore S1133, CA1816 // Dispose methods should call SuppressFinalize

}

/*
 * Groups the import repositories into one unit of work spanning two databases. The constructor
 * begins a transaction on the configuration context and on the GalviZa context, and repository
 * writes are tracked in those contexts. Commit saves and commits both, and Dispose releases the
 * transactions and then the contexts. Any failure in Commit rolls back both transactions and
 * rethrows.
 */
using System;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Exceptions;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Identity;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    public class IdentityServerImportTransactionUnitOfWork : IImportTransactionUnitOfWork, IDisposable
    {
        /// <summary>
        /// There is one transaction per context; both are opened in the constructor and held until
        /// Commit or Dispose.
        /// </summary>
        private readonly IDbContextTransaction identityServerTransaction;
        private readonly IDbContextTransaction identityTransaction;
        private readonly IdentityServerExtendedConfigurationDbContext allConfigurationDbContext;
        private readonly GalviZaDbContext galviZaDbContext;

        public IdentityServerImportTransactionUnitOfWork(
            IdentityServerExtendedConfigurationDbContext allConfigurationDbContext,
            GalviZaDbContext galviZaDbContext,
            IClientRepository clientRepository,
            IApiResourceRepository apiResourceRepository,
            IIdentityResourceRepository identityResourceRepository,
            IRelyingPartyRepository relyingPartyRepository,
            IServiceProviderRepository serviceProviderRepository,
            IGalviZaClaimTypeRepository claimTypeRepository)
        {
            this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
            this.galviZaDbContext = galviZaDbContext ?? throw new ArgumentNullException(nameof(galviZaDbContext));
            ClientRepository = clientRepository ?? throw new ArgumentNullException(nameof(clientRepository));
            ApiResourceRepository =
                apiResourceRepository ?? throw new ArgumentNullException(nameof(apiResourceRepository));
            IdentityResourceRepository = identityResourceRepository ??
                                         throw new ArgumentNullException(nameof(identityResourceRepository));
            RelyingPartyRepository = relyingPartyRepository ?? throw new ArgumentNullException(nameof(relyingPartyRepository));
            ServiceProviderRepository = serviceProviderRepository ?? throw new ArgumentNullException(nameof(serviceProviderRepository));
            ClaimTypeRepository = claimTypeRepository ?? throw new ArgumentNullException(nameof(claimTypeRepository));

            // Transactions start at construction, so any SaveChanges on these contexts during the
            // unit of work's life runs inside them.
            identityServerTransaction = allConfigurationDbContext.Database.BeginTransaction();
            identityTransaction = galviZaDbContext.Database.BeginTransaction();
        }

        public IClientRepository ClientRepository { get; }
        public IApiResourceRepository ApiResourceRepository { get; }
        public IIdentityResourceRepository IdentityResourceRepository { get; }
        public IRelyingPartyRepository RelyingPartyRepository { get; }
        public IServiceProviderRepository ServiceProviderRepository { get; }
        public IGalviZaClaimTypeRepository ClaimTypeRepository { get; }

        public void Commit()
        {
            try
            {
                // The GalviZa context is saved and committed before the configuration
                // context. If the second commit throws, the first has already committed, and its
                // rollback in the catch block then fails.
                this.galviZaDbContext.SaveChanges();
                this.allConfigurationDbContext.SaveChanges();

                // Until these commits, rows written by SaveChanges stay inside the open
                // transactions.
                identityTransaction.Commit();
                identityServerTransaction.Commit();
            }
            catch (Exception)
            {
                // Both transactions are rolled back before the bare throw rethrows the original
                // exception with its stack trace.
                identityTransaction.Rollback();
                identityServerTransaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Transactions are disposed before the contexts that own their connections; disposing a
        /// transaction that was never committed rolls it back, so dropping the unit of work without
        /// Commit discards the import.
        /// </summary>
        public void Dispose()
        {
            identityTransaction.Dispose();
            identityServerTransaction.Dispose();

            // The contexts are disposed here even though the factory created and shares them, so
            // they cannot be used by another unit of work afterwards.
            galviZaDbContext.Dispose();
            allConfigurationDbContext.Dispose();

            GC.SuppressFinalize(this);
        }
    }
}

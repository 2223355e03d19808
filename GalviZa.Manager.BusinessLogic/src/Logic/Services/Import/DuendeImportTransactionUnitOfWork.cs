/*
 * Wraps one configuration DbContext in a database transaction that is begun in the constructor,
 * and exposes the repositories callers use to stage changes. Commit saves pending changes and then
 * commits the transaction. If either step throws, it rolls back and rethrows. Dispose releases the
 * transaction before the context, and disposing without calling Commit leaves the transaction
 * uncommitted.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Repository;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using Microsoft.EntityFrameworkCore.Storage;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public class DuendeImportTransactionUnitOfWork : IImportTransactionUnitOfWork, IDisposable
{
    /// <summary>
    /// Belongs to this instance alone: opened at construction and released in Dispose.
    /// </summary>
    private readonly IDbContextTransaction identityServerTransaction;
    private readonly DuendeExtendedConfigurationDbContext allConfigurationDbContext;

    public DuendeImportTransactionUnitOfWork(
        DuendeExtendedConfigurationDbContext allConfigurationDbContext,
        IClientRepository clientRepository, 
        IApiResourceRepository apiResourceRepository,
        IIdentityResourceRepository identityResourceRepository,
        IRelyingPartyRepository relyingPartyRepository,
        IServiceProviderRepository serviceProviderRepository)
    {
        this.allConfigurationDbContext = allConfigurationDbContext 
                                      ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
        ClientRepository = clientRepository ?? throw new ArgumentNullException(nameof(clientRepository));
        ApiResourceRepository = apiResourceRepository ?? throw new ArgumentNullException(nameof(apiResourceRepository));
        IdentityResourceRepository = identityResourceRepository 
                                     ?? throw new ArgumentNullException(nameof(identityResourceRepository));
        RelyingPartyRepository = relyingPartyRepository ?? throw new ArgumentNullException(nameof(relyingPartyRepository));
        ServiceProviderRepository = serviceProviderRepository 
                                    ?? throw new ArgumentNullException(nameof(serviceProviderRepository));
        
        // Begun only after every argument check has passed, so a null argument throws before any
        // transaction is opened.
        identityServerTransaction = allConfigurationDbContext.Database.BeginTransaction();
    }

    public void Commit()
    {
        try
        {
            // Changes are flushed inside the open transaction before it commits, so either both
            // writes and commit succeed or the rollback below discards what was written.
            allConfigurationDbContext.SaveChanges();
            identityServerTransaction.Commit();
        }
        catch (Exception)
        {
            // Undoes whatever SaveChanges wrote. The bare throw keeps the original exception and
            // its stack trace.
            identityServerTransaction.Rollback();
            throw;
        }
    }
    
    public IClientRepository ClientRepository { get; }
    public IApiResourceRepository ApiResourceRepository { get; }
    public IIdentityResourceRepository IdentityResourceRepository { get; }
    public IRelyingPartyRepository RelyingPartyRepository { get; }
    public IServiceProviderRepository ServiceProviderRepository { get; }

    public void Dispose()
    {
        // The transaction is released before the context whose connection it runs on.
        identityServerTransaction.Dispose();
        allConfigurationDbContext.Dispose();
        
        GC.SuppressFinalize(this);
    }
}

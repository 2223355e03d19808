/*
 * Holds one import's database work in one transaction. The constructor opens the transaction on
 * the configuration context it is given, and the factory builds each repository on that same
 * context. Commit saves and commits everything together, or rolls back, and Dispose releases the
 * transaction and then the context.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.BusinessLogic.Repository;
using Microsoft.EntityFrameworkCore.Storage;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public class DuendeImportTransactionUnitOfWork: IImportTransactionUnitOfWork, IDisposable
{
	private readonly IDbContextTransaction identityServerTransaction;
	private readonly DuendeExtendedConfigurationDbContext allConfigurationDbContext;

    public DuendeImportTransactionUnitOfWork(DuendeExtendedConfigurationDbContext allConfigurationDbContext, IClientRepository clientRepository, IApiResourceRepository apiResourceRepository, IIdentityResourceRepository identityResourceRepository, IRelyingPartyRepository relyingPartyRepository, IServiceProviderRepository serviceProviderRepository)
    {
		this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
		ClientRepository = clientRepository ?? throw new ArgumentNullException(nameof(clientRepository));
		ApiResourceRepository = apiResourceRepository ?? throw new ArgumentNullException(nameof(apiResourceRepository));
		IdentityResourceRepository = identityResourceRepository ?? throw new ArgumentNullException(nameof(identityResourceRepository));
		RelyingPartyRepository = relyingPartyRepository ?? throw new ArgumentNullException(nameof(relyingPartyRepository));
		ServiceProviderRepository = serviceProviderRepository ?? throw new ArgumentNullException(nameof(serviceProviderRepository));
		// The transaction starts only after every null check has passed, so a bad argument throws
		// before anything is opened.
		identityServerTransaction = allConfigurationDbContext.Database.BeginTransaction();
    }

	public IClientRepository ClientRepository { get; }
	public IApiResourceRepository ApiResourceRepository { get; }
	public IIdentityResourceRepository IdentityResourceRepository { get; }

	public IRelyingPartyRepository RelyingPartyRepository { get; }
	public IServiceProviderRepository ServiceProviderRepository { get; }

    public void Commit()
    {
        try
        {
            // SaveChanges must come first so pending tracked changes are written inside the open
            // transaction; committing first would leave them unsaved.
            allConfigurationDbContext.SaveChanges();
            identityServerTransaction.Commit();
        }
        catch (Exception)
        {
            // If saving or committing fails, the rollback undoes rows already written, and the
            // original exception is then rethrown unchanged.
            identityServerTransaction.Rollback();
            throw;
        }
    }

    public void Dispose()
	{
		// The transaction is released before the context it runs on; disposing without Commit
		// leaves its changes uncommitted.
		identityServerTransaction.Dispose();
		allConfigurationDbContext.Dispose();
		GC.SuppressFinalize(this);
	}
}

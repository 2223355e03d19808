/*
 * Creates IImportTransactionUnitOfWork instances, which implement IDisposable.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public interface IImportTransactionUnitOfWorkFactory
{
    IImportTransactionUnitOfWork Create();
}

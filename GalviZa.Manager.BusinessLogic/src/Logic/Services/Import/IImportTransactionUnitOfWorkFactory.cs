/*
 * Creates an IImportTransactionUnitOfWork, which the caller owns and disposes.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    public interface IImportTransactionUnitOfWorkFactory
    {
        IImportTransactionUnitOfWork Create();
    }
}

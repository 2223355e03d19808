/*
 * Creates an IUnitOfWork, which the caller owns and disposes.
 */
namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer
{
    public interface IUnitOfWorkFactory
    {
        IUnitOfWork Create();
    }
}

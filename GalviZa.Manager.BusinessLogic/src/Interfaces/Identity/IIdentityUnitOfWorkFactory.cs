/*
 * Creates an identity unit of work, which is IDisposable.
 */
namespace GalviZa.Manager.BusinessLogic.Interfaces.Identity
{
    public interface IIdentityUnitOfWorkFactory
    {
        IIdentityUnitOfWork Create();
    }
}

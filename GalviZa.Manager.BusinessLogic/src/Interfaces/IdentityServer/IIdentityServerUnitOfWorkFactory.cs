/*
 * Declares a factory whose single Create method returns an identity server unit of work.
 */
namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer
{
    public interface IIdentityServerUnitOfWorkFactory
    {
        IIdentityServerUnitOfWork Create();
    }
}

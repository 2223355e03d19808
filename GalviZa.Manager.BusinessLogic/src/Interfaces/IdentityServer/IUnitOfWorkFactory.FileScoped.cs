/*
 * Produces IUnitOfWork instances, each of which is disposable.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface IUnitOfWorkFactory
{
    IUnitOfWork Create();
}

/*
 * Builds an IResourceNameValidator that works against the IUnitOfWork the caller passes in.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Validators
{
    public interface IResourceNameValidatorFactory
    {
        IResourceNameValidator Create(IUnitOfWork unitOfWork);
    }
}

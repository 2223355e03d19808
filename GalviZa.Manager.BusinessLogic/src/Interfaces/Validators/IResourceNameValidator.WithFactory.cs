/*
 * Validates resource names asynchronously; the factory builds a validator bound to whichever unit
 * of work the caller passes in.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Validators;

public interface IResourceNameValidator
{
    Task<bool> IsValidResourceName(string name);
}

public interface IResourceNameValidatorFactory
{
    IResourceNameValidator Create(IUnitOfWork unitOfWork);
}

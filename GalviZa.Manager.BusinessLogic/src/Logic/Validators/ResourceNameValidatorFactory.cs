/*
 * Creates a ResourceNameValidator bound to the repositories of the given unit of work, so
 * validation reads through that same unit.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;

namespace GalviZa.Manager.BusinessLogic.Logic.Validators;

public class ResourceNameValidatorFactory : IResourceNameValidatorFactory
{
    public IResourceNameValidator Create(IUnitOfWork unitOfWork)
    {
        return new ResourceNameValidator(unitOfWork.ApiResourceRepository, unitOfWork.IdentityResourceRepository);
    }
}

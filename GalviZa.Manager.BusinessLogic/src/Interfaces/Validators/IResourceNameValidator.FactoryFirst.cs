/*
 * The factory binds a validator to a given unit of work, and the validator checks a resource name
 * asynchronously.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Validators;

public interface IResourceNameValidatorFactory
{
    IResourceNameValidator Create(IUnitOfWork unitOfWork);
}

public interface IResourceNameValidator
{
    Task<bool> IsValidResourceName(string name);
}

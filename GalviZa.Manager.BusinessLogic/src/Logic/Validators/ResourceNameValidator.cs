/*
 * Checks whether a resource name is still free: it is valid only when no identity resource has
 * that name and no API resource has a scope with that name. The factory builds a validator over a
 * given unit of work's repositories, so both lookups run against that unit.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using System;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Validators
{
    public class ResourceNameValidator : IResourceNameValidator
    {
        private readonly IApiResourceRepository apiResourceRepository;
        private readonly IIdentityResourceRepository identityResourceRepository;

        public ResourceNameValidator(IApiResourceRepository apiResourceRepository, IIdentityResourceRepository identityResourceRepository)
        {
            this.apiResourceRepository = apiResourceRepository ?? throw new ArgumentNullException(nameof(apiResourceRepository));
            this.identityResourceRepository = identityResourceRepository ?? throw new ArgumentNullException(nameof(identityResourceRepository));
        }

        public async Task<bool> IsValidResourceName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Identity resources are checked first; a match returns false without querying API
            // resources.
            var identityResource = await this.identityResourceRepository.GetByName(name);
            if(identityResource != null)
            {
                return false;
            }

            var apiResource = await this.apiResourceRepository.GetByScopeName(name);
            if(apiResource != null)
            {
                return false;
            }

            return true;
        }
    }

    public class ResourceNameValidatorFactory : IResourceNameValidatorFactory
    {
        public IResourceNameValidator Create(IUnitOfWork unitOfWork)
        {
            // Each call creates a new validator bound to this unit of work's repositories.
            return new ResourceNameValidator(unitOfWork.ApiResourceRepository, unitOfWork.IdentityResourceRepository);
        }
    }
}

/*
 * Decides whether a name is free for a new resource. It checks that no identity resource has that
 * name and that no API resource has a scope with that name.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;

namespace GalviZa.Manager.BusinessLogic.Logic.Validators;

public class ResourceNameValidator : IResourceNameValidator
{
    private readonly IApiResourceRepository apiResourceRepository;
    private readonly IIdentityResourceRepository identityResourceRepository;

    public ResourceNameValidator(
        IApiResourceRepository apiResourceRepository,
        IIdentityResourceRepository identityResourceRepository)
    {
        this.apiResourceRepository = apiResourceRepository ?? throw new ArgumentNullException(nameof(apiResourceRepository));
        this.identityResourceRepository = identityResourceRepository ?? throw new ArgumentNullException(nameof(identityResourceRepository));
    }

    /// <summary>
    /// Throws on null. It returns false as soon as either lookup finds a match, so the API
    /// repository is queried only when the identity lookup finds nothing.
    /// </summary>
    public async Task<bool> IsValidResourceName(string name)
    {
        if (name is null)
        {
            throw new ArgumentNullException(nameof(name));
        }

        var idr = await this.identityResourceRepository.GetByName(name);
        if (idr is not null)
        {
            return false;
        }

        var apir = await this.apiResourceRepository.GetByScopeName(name);
        if (apir is not null)
        {
            return false;
        }

        return true;
    }
}

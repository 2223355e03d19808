using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

/// <summary>
/// Protected resources through the identity server's unit of work, as IdentityResourceService does
/// for identity resources: validated, unique by name, reserved (NonEditable) ones refused, every
/// change committed once.
/// </summary>
public class ApiResourceService : IApiResourceService
{
    private readonly IUnitOfWorkFactory factory;
    private readonly IValidator<ApiResource> resourceValidator;
    private readonly ILookupNormalizer normalizer;
    private readonly IResourceNameValidatorFactory resourceNameValidatorFactory;

    public ApiResourceService(IUnitOfWorkFactory factory, IValidator<ApiResource> resourceValidator, ILookupNormalizer normalizer,
        IResourceNameValidatorFactory resourceNameValidatorFactory)
    {
        this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
        this.resourceValidator = resourceValidator ?? throw new ArgumentNullException(nameof(resourceValidator));
        this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        this.resourceNameValidatorFactory = resourceNameValidatorFactory ?? throw new ArgumentNullException(nameof(resourceNameValidatorFactory));
    }

    public async Task<IdentityResult> Create(ApiResource resource)
    {
        ArgumentNullException.ThrowIfNull(resource);

        // Validation runs before a unit of work is opened, so an invalid resource never reaches
        // the repository.
        var result = await resourceValidator.Validate(resource);
        if (!result.Succeeded)
        {
            return result;
        }

        using var uow = factory.Create();
        // A name that fails the check is reported as a duplicate whatever the validator's reason.
        if (!await resourceNameValidatorFactory.Create(uow).IsValidResourceName(resource.Name))
        {
            return Failed("Resource with Name " + resource.Name + " already exists");
        }

        // Get filters on the normalized name, so it is recomputed from Name on every create and
        // update.
        resource.NormalizedName = normalizer.NormalizeName(resource.Name);
        result = await uow.ApiResourceRepository.Add(resource);
        // A failed Add is returned as it is, and the unit of work is disposed without committing.
        return result.Succeeded ? await uow.Commit() : result;
    }

    public async Task<IdentityResult> Delete(string id)
    {
        ArgumentException.ThrowIfNullOrEmpty(id);

        using var uow = factory.Create();
        var resource = await uow.ApiResourceRepository.GetById(id);
        if (resource == null)
        {
            // An id that is not found still commits and returns the commit's result, so a missing
            // resource is not reported as a failure.
            return await uow.Commit();
        }

        if (resource.NonEditable)
        {
            return Failed("Cannot delete reserved resource");
        }

        var result = await uow.ApiResourceRepository.Delete(resource.Id);
        return result.Succeeded ? await uow.Commit() : result;
    }

    public async Task<ApiResource> GetById(string id)
    {
        using var uow = factory.Create();
        return await uow.ApiResourceRepository.GetById(id);
    }

    public async Task<ApiResource> GetByApiResourceName(string name)
    {
        using var uow = factory.Create();
        return await uow.ApiResourceRepository.GetByApiResourceName(name);
    }

    /// <summary>
    /// Every resource, or those whose normalized name contains the normalized term.
    /// </summary>
    public async Task<IList<ApiResource>> Get(string name = null)
    {
        using var uow = factory.Create();
        var resources = await uow.ApiResourceRepository.GetAll();
        // A null, empty or whitespace term returns every resource unfiltered.
        if (!string.IsNullOrWhiteSpace(name))
        {
            var term = normalizer.NormalizeName(name);
            // Resources stored without a normalized name never match a filtered search.
            resources = resources.Where(x => x.NormalizedName != null && x.NormalizedName.Contains(term));
        }

        return resources.ToList();
    }

    public async Task<IdentityResult> Update(ApiResource resource)
    {
        ArgumentNullException.ThrowIfNull(resource);

        using var uow = factory.Create();
        var existing = await uow.ApiResourceRepository.GetById(resource.Id);
        if (existing == null)
        {
            return Failed("Resource with Id " + resource.Id + " does not exist");
        }

        // The reserved flag is read from the stored copy, not the input, so clearing NonEditable
        // on the input cannot unlock a reserved resource.
        if (existing.NonEditable)
        {
            return Failed("Cannot update reserved resource");
        }

        var result = await resourceValidator.Validate(resource);
        if (!result.Succeeded)
        {
            return result;
        }

        // The duplicate check runs only when the name changes, so a resource keeping its own name
        // is not flagged. The comparison is ordinal, so a case-only rename is still checked.
        if (existing.Name != resource.Name && !await resourceNameValidatorFactory.Create(uow).IsValidResourceName(resource.Name))
        {
            return Failed("Resource with Name " + resource.Name + " already exists");
        }

        resource.NormalizedName = normalizer.NormalizeName(resource.Name);
        result = await uow.ApiResourceRepository.Update(resource);
        return result.Succeeded ? await uow.Commit() : result;
    }

    public async Task<Scope> GetScopeByName(string name)
    {
        using var uow = factory.Create();
        return await uow.ApiResourceRepository.GetByScopeName(name);
    }

    public async Task<IdentityResult> CreateScope(Scope scope)
    {
        ArgumentNullException.ThrowIfNull(scope);

        using var uow = factory.Create();
        // Scopes skip the validator, the name check and the NonEditable guard that resources go
        // through.
        var result = await uow.ApiResourceRepository.AddScope(scope);
        return result.Succeeded ? await uow.Commit() : result;
    }

    public async Task<IdentityResult> UpdateScope(Scope scope)
    {
        ArgumentNullException.ThrowIfNull(scope);

        using var uow = factory.Create();
        var result = await uow.ApiResourceRepository.UpdateScope(scope);
        return result.Succeeded ? await uow.Commit() : result;
    }

    public async Task<IdentityResult> DeleteScope(string name)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);

        using var uow = factory.Create();
        var result = await uow.ApiResourceRepository.DeleteScope(name);
        return result.Succeeded ? await uow.Commit() : result;
    }

    /// <summary>
    /// The scopes that the resource names, in its order; names with no scope are skipped.
    /// </summary>
    public async Task<List<Scope>> GetScopesForResource(ApiResource resource)
    {
        ArgumentNullException.ThrowIfNull(resource);

        using var uow = factory.Create();
        var scopes = new List<Scope>();
        // Null Scopes yield an empty list. Each name is looked up on its own within the same unit
        // of work.
        foreach (var name in resource.Scopes ?? new List<string>())
        {
            var scope = await uow.ApiResourceRepository.GetByScopeName(name);
            if (scope != null)
            {
                scopes.Add(scope);
            }
        }

        return scopes;
    }

    private static IdentityResult Failed(string description) =>
        IdentityResult.Failed(new IdentityError { Description = description });
}

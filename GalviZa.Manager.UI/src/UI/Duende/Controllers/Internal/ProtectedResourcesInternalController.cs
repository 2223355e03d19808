using GalviZa.Manager.Auditing;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using CYDETRA.Audit;

namespace GalviZa.Manager.UI.Duende.Controllers.Internal;

/// <summary>
/// The protected (API) resources' work behind ProtectedResourcesController: each action checks
/// permission, calls the API resource service and records one audit event before returning.
/// Secrets and scopes are changed on the stored resource and saved with it.
/// </summary>
// Reached through its interface only, not routed (the UI controller serves the routes).
[NonController]
public class ProtectedResourcesInternalController(
    IApiResourceService service, IScopesService scopesService, IRecordAuditEventsService audit, IAuditDescriptionService descriptionService, IAuthorizationHandler authorizationHandler, TimeProvider timeProvider) : ControllerBase, IProtectedResourcesInternalController
{
    private readonly IApiResourceService service = service ?? throw new ArgumentNullException(nameof(service));
    private readonly IScopesService scopesService = scopesService ?? throw new ArgumentNullException(nameof(scopesService));
    private readonly IRecordAuditEventsService audit = audit ?? throw new ArgumentNullException(nameof(audit));
    private readonly IAuditDescriptionService descriptionService = descriptionService ?? throw new ArgumentNullException(nameof(descriptionService));
    private readonly IAuthorizationHandler authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
    private readonly TimeProvider timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));

    /// <summary>
    /// Every audit entry from this controller uses the protected resource type, except
    /// GetAllScopes, which uses the scope type.
    /// </summary>
    private static readonly string Type = AuditableResourceType.ProtectedResource;

    public async Task<IActionResult> Create(CreateProtectedResourceDto resource)
    {
        var auth = await authorizationHandler.CanCreate(new DuendeApiResource());
        if (!auth.IsAuthorized)
        {
            // When a body is present its name is taken, so an unauthorized create is still audited
            // with the requested name.
            audit.RecordUnauthorizedFailure(AuditActions.ActionCreateProtectedResource, Type, "", resource?.Name ?? "");
            return Unauthorized(auth.FailureAdvice);
        }

        // A null body and an invalid model share one failure audit. The response differs: plain
        // text for null, model errors otherwise.
        if (resource is null || !ModelState.IsValid)
        {
            audit.RecordFailure(AuditActions.ActionCreateProtectedResource, Type);
            return resource is null ? BadRequest("Resource cannot be null") : BadRequest(ErrorDto.FromModelState(ModelState));
        }

        var toCreate = resource.ToDuendeApiResource();
        // Secrets sent with the resource are hashed through NewSecret. When none are sent the list
        // is empty rather than null.
        toCreate.ApiSecrets = resource.ResourceSecrets?.Select(NewSecret).ToList() ?? new List<Secret>();
        var result = await service.Create(toCreate);
        if (!result.Succeeded)
        {
            audit.RecordFailure(AuditActions.ActionCreateProtectedResource, Type, "", resource.Name);
            return BadRequest(ErrorDto.FromIdentityResult(result));
        }

        // Create returns no entity, so the record is read back by name. Unlike the identity
        // resource controller, the Location route value here is the Id.
        var found = await service.GetByApiResourceName(resource.Name);
        audit.RecordSuccess(AuditActions.ActionCreateProtectedResource, Type, found.Id, found.DisplayName,
            new FormattedString(AuditDescriptions.SuccessCreateProtectedResource, audit.GetResourceActor().DisplayName, found.DisplayName, descriptionService.BuildCreateDescription(resource)));
        return CreatedAtAction(nameof(GetById), "ProtectedResources", new { id = found.Id }, "Protected Resource Successfully Created");
    }

    public async Task<IActionResult> Delete(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            audit.RecordFailure(AuditActions.ActionDeleteProtectedResource, Type);
            return BadRequest("id cannot be null");
        }

        var found = await service.GetById(id);
        // The lookup runs first so that CanDelete judges the stored resource. An unknown id is
        // judged against a blank resource instead.
        var auth = await authorizationHandler.CanDelete(found ?? new DuendeApiResource());
        if (!auth.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(AuditActions.ActionDeleteProtectedResource, Type, id, found?.Name ?? "");
            return Unauthorized(auth.FailureAdvice);
        }

        if (found is null)
        {
            // A missing resource gets the same 204 as a deleted one; it is audited as a failure.
            audit.RecordFailure(AuditActions.ActionDeleteProtectedResource, Type, id, "");
            return NoContent();
        }

        var result = await service.Delete(found.Id);
        if (!result.Succeeded)
        {
            audit.RecordFailure(AuditActions.ActionDeleteProtectedResource, Type, id, found.DisplayName);
            return BadRequest(ErrorDto.FromIdentityResult(result));
        }

        audit.RecordSuccess(AuditActions.ActionDeleteProtectedResource, Type, id, found.DisplayName,
            new FormattedString(AuditDescriptions.SuccessDeleteProtectedResource, audit.GetResourceActor().DisplayName, found.DisplayName));
        return NoContent();
    }

    public async Task<IActionResult> GetById(string id)
    {
        // A blank id skips the lookup but still passes through the view check, so an unauthorized
        // caller gets 401 and an authorized one gets 404.
        var found = string.IsNullOrWhiteSpace(id) ? null : await service.GetById(id);
        var auth = await authorizationHandler.CanView(found ?? new DuendeApiResource());
        if (!auth.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(AuditActions.ActionGetByIdProtectedResource, Type, id ?? "", found?.Name ?? "");
            return Unauthorized(auth.FailureAdvice);
        }

        if (found is null)
        {
            audit.RecordFailure(AuditActions.ActionGetByIdProtectedResource, Type, id ?? "", "");
            return NotFound();
        }

        // Scopes are fetched separately because the mapping takes them alongside the resource.
        var scopes = await service.GetScopesForResource(found);
        audit.RecordSuccess(AuditActions.ActionGetByIdProtectedResource, Type, id, found.DisplayName,
            new FormattedString(AuditDescriptions.SuccessGetByIdProtectedResource, audit.GetResourceActor().DisplayName, found.DisplayName));
        return Ok(found.ToDto(scopes, true));
    }

    public async Task<IActionResult> Get(string? name = null)
    {
        var denied = await CheckView(AuditActions.ActionGetProtectedResource);
        if (denied != null)
        {
            return denied;
        }

        // Scopes are fetched one resource at a time, so a list of n resources makes n further
        // service calls.
        var resources = await service.Get(name);
        // The listing is audited as soon as the resources are loaded, before the DTOs are built.
        RecordListed(name);
        var dtos = new List<ProtectedResourceDto>();
        foreach (var resource in resources)
        {
            dtos.Add(resource.ToDto(await service.GetScopesForResource(resource), true));
        }

        return Ok(dtos.OrderBy(x => x.DisplayName).ToList());
    }

    public async Task<IActionResult> GetPaginated(int page = 1, int pagesize = 25, string name = null)
    {
        var denied = await CheckView(AuditActions.ActionGetProtectedResource);
        if (denied != null)
        {
            return denied;
        }

        // One page of the resources that match the name, in display name order.
        var pagination = new Pagination(page, pagesize);
        // Every match is loaded and sorted in memory before Skip and Take. Sorting first keeps the
        // pages consistent, and TotalCount counts all matches, not only the page.
        var resources = (await service.Get(name)).OrderBy(x => x.DisplayName).ToList();
        RecordListed(name);
        return Ok(new PagedResult<DuendeLightweightApiResource>(pagination)
        {
            TotalCount = resources.Count,
            IsSorted = true,
            Results = resources.Skip(pagination.LinesToSkip()).Take(pagination.PageSize)
                .Select(x => x.ToDuendeLightweightApiResource()).ToList()
        });
    }

    public async Task<IActionResult> GetAllScopes()
    {
        // Permission is checked against a blank scope rather than an API resource, and the audit
        // uses the Scope type.
        var auth = await authorizationHandler.CanView(new DuendeScope());
        if (!auth.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(AuditActions.ActionGetScopes, AuditableResourceType.Scope, "", "");
            return Unauthorized(auth.FailureAdvice);
        }

        var scopes = await scopesService.GetAll();
        audit.RecordSuccess(AuditActions.ActionGetScopes, AuditableResourceType.Scope, AuditResourceIdentifier.All, AuditResourceIdentifier.All,
            new FormattedString(AuditDescriptions.SuccessGetAllScopes, audit.GetResourceActor().DisplayName));
        return Ok(scopes);
    }

    public async Task<IActionResult> Update(string id, ProtectedResourceDto resource)
    {
        // Body checks run before the lookup and the permission check, so a bad body gets 400 even
        // from a caller who may not update.
        if (resource is null || !ModelState.IsValid)
        {
            audit.RecordFailure(AuditActions.ActionUpdateProtectedResource, Type, id ?? "", "");
            return resource is null ? BadRequest("Resource cannot be null") : BadRequest(ErrorDto.FromModelState(ModelState));
        }

        var (found, denied) = await FindForUpdate(id, AuditActions.ActionUpdateProtectedResource);
        if (denied != null)
        {
            return denied;
        }

        // The resource keeps its id, name, scopes and stored (hashed) secrets: those change through
        // their own actions.
        var toUpdate = resource.ToDuendeApiResource();
        toUpdate.Id = found.Id;
        toUpdate.Name = found.Name;
        toUpdate.Scopes = found.Scopes;
        toUpdate.ApiSecrets = found.ApiSecrets;
        // Both sides of the difference use the stored resource's scopes, so the scope list never
        // shows as changed by this action.
        var scopes = await service.GetScopesForResource(found);
        return await Save(toUpdate, AuditActions.ActionUpdateProtectedResource,
            new FormattedString(AuditDescriptions.SuccessUpdateProtectedResource, audit.GetResourceActor().DisplayName, toUpdate.DisplayName,
                descriptionService.BuildUpdateDifferencesDescription(found.ToDto(scopes, true), toUpdate.ToDto(scopes, true))));
    }

    public async Task<IActionResult> AddSecret(string id, CreateSecretDto secret)
    {
        // A value made only of whitespace counts as missing.
        if (secret is null || string.IsNullOrWhiteSpace(secret.Value))
        {
            audit.RecordFailure(AuditActions.ActionAddSecretProtectedResource, Type, id ?? "", "");
            return BadRequest("A secret value is required");
        }

        var (found, denied) = await FindForUpdate(id, AuditActions.ActionAddSecretProtectedResource);
        if (denied != null)
        {
            return denied;
        }

        // The new secret is appended to a new list, so a resource with a null secret list still
        // works. The value is hashed before it is stored.
        found.ApiSecrets = (found.ApiSecrets ?? new List<Secret>()).Append(NewSecret(secret)).ToList();
        // Add actions answer 200 instead of the 204 that Save returns by default.
        return await Save(found, AuditActions.ActionAddSecretProtectedResource,
            new FormattedString(AuditDescriptions.SuccessAddSecretProtectedResource, audit.GetResourceActor().DisplayName, found.DisplayName), Ok());
    }

    public async Task<IActionResult> UpdateSecret(string id, int secretId, SecretDto secret)
    {
        if (secret is null)
        {
            audit.RecordFailure(AuditActions.ActionUpdateSecretProtectedResource, Type, id ?? "", "");
            return BadRequest("Secret cannot be null");
        }

        var (found, denied) = await FindForUpdate(id, AuditActions.ActionUpdateSecretProtectedResource);
        if (denied != null)
        {
            return denied;
        }

        // The secret id is looked up only among this resource's secrets, so an id belonging to
        // another resource gives 404.
        var existing = found.ApiSecrets?.FirstOrDefault(x => x.Id == secretId);
        if (existing is null)
        {
            audit.RecordFailure(AuditActions.ActionUpdateSecretProtectedResource, Type, found.Id, found.DisplayName);
            return NotFound();
        }

        // The stored value is a hash: only the description and expiry change.
        existing.Description = secret.Description;
        existing.Expiration = secret.Expiration;
        return await Save(found, AuditActions.ActionUpdateSecretProtectedResource,
            new FormattedString(AuditDescriptions.SuccessUpdateSecretProtectedResource, audit.GetResourceActor().DisplayName, found.DisplayName));
    }

    public async Task<IActionResult> DeleteSecret(string id, int secretId)
    {
        var (found, denied) = await FindForUpdate(id, AuditActions.ActionDeleteSecretProtectedResource);
        if (denied != null)
        {
            return denied;
        }

        // An absent secret gives 204, as deleting a missing resource does, and is audited as a
        // failure.
        if (found.ApiSecrets?.Any(x => x.Id == secretId) != true)
        {
            audit.RecordFailure(AuditActions.ActionDeleteSecretProtectedResource, Type, found.Id, found.DisplayName);
            return NoContent();
        }

        found.ApiSecrets = found.ApiSecrets.Where(x => x.Id != secretId).ToList();
        return await Save(found, AuditActions.ActionDeleteSecretProtectedResource,
            new FormattedString(AuditDescriptions.SuccessDeleteSecretProtectedResource, audit.GetResourceActor().DisplayName, found.DisplayName));
    }

    public async Task<IActionResult> AddScope(string id, ScopeDto scope)
    {
        if (scope is null || string.IsNullOrWhiteSpace(scope.Name))
        {
            audit.RecordFailure(AuditActions.ActionAddScopeProtectedResource, Type, id ?? "", "");
            return BadRequest("A scope name is required");
        }

        var (found, denied) = await FindForUpdate(id, AuditActions.ActionAddScopeProtectedResource);
        if (denied != null)
        {
            return denied;
        }

        // A scope that no resource defines yet is created first; the resource then lists it.
        if (await service.GetScopeByName(scope.Name) is null)
        {
            // If the scope cannot be created, the action stops here before the resource is
            // changed.
            var created = await service.CreateScope(scope.ToDuendeScope());
            if (!created.Succeeded)
            {
                audit.RecordFailure(AuditActions.ActionAddScopeProtectedResource, Type, found.Id, found.DisplayName);
                return BadRequest(ErrorDto.FromIdentityResult(created));
            }
        }

        // A scope the resource already lists is not added twice. The save still runs and is
        // audited as a success.
        if (found.Scopes?.Contains(scope.Name) != true)
        {
            found.Scopes = (found.Scopes ?? new List<string>()).Append(scope.Name).ToList();
        }

        return await Save(found, AuditActions.ActionAddScopeProtectedResource,
            new FormattedString(AuditDescriptions.SuccessAddScopeProtectedResource, audit.GetResourceActor().DisplayName, scope.Name, found.DisplayName), Ok());
    }

    public async Task<IActionResult> UpdateScope(string id, string scopeName, ScopeDto scope)
    {
        // A blank scope name in the route is refused with the same message as a missing body.
        if (scope is null || string.IsNullOrWhiteSpace(scopeName))
        {
            audit.RecordFailure(AuditActions.ActionUpdateScopeProtectedResource, Type, id ?? "", "");
            return BadRequest("Scope cannot be null");
        }

        var (found, denied) = await FindForUpdate(id, AuditActions.ActionUpdateScopeProtectedResource);
        if (denied != null)
        {
            return denied;
        }

        var existing = await service.GetScopeByName(scopeName);
        // The scope must both exist and be listed by this resource. Otherwise the answer is 404,
        // so another resource's scopes cannot be edited through this one.
        if (existing is null || found.Scopes?.Contains(scopeName) != true)
        {
            audit.RecordFailure(AuditActions.ActionUpdateScopeProtectedResource, Type, found.Id, found.DisplayName);
            return NotFound();
        }

        // The scope keeps its name and id; its other values come from the request body.
        var toUpdate = scope.ToDuendeScope();
        toUpdate.Id = existing.Id;
        toUpdate.Name = existing.Name;
        // Only the scope itself is saved here. The resource does not change, so Save is not used.
        var result = await service.UpdateScope(toUpdate);
        if (!result.Succeeded)
        {
            audit.RecordFailure(AuditActions.ActionUpdateScopeProtectedResource, Type, found.Id, found.DisplayName);
            return BadRequest(ErrorDto.FromIdentityResult(result));
        }

        audit.RecordSuccess(AuditActions.ActionUpdateScopeProtectedResource, Type, found.Id, found.DisplayName,
            new FormattedString(AuditDescriptions.SuccessUpdateScopeProtectedResource, audit.GetResourceActor().DisplayName, scopeName, found.DisplayName,
                descriptionService.BuildUpdateDifferencesDescription(existing.ToDto(), toUpdate.ToDto())));
        return NoContent();
    }

    public async Task<IActionResult> DeleteScope(string id, string scopeName)
    {
        var (found, denied) = await FindForUpdate(id, AuditActions.ActionDeleteScopeProtectedResource);
        if (denied != null)
        {
            return denied;
        }

        // A blank scope name or a scope the resource does not list gives 204, matching the other
        // delete actions.
        if (string.IsNullOrWhiteSpace(scopeName) || found.Scopes?.Contains(scopeName) != true)
        {
            audit.RecordFailure(AuditActions.ActionDeleteScopeProtectedResource, Type, found.Id, found.DisplayName);
            return NoContent();
        }

        // The resource stops listing the scope; the scope itself stays, as other resources may list it.
        found.Scopes = found.Scopes.Where(x => x != scopeName).ToList();
        return await Save(found, AuditActions.ActionDeleteScopeProtectedResource,
            new FormattedString(AuditDescriptions.SuccessDeleteScopeProtectedResource, audit.GetResourceActor().DisplayName, scopeName, found.DisplayName));
    }

    private Secret NewSecret(CreateSecretDto secret)
    {
        // A blank type defaults to SharedSecret. Spaces are removed only from the type passed to
        // the hash, so "Shared Secret" and "SharedSecret" hash alike while the stored Type keeps
        // its spaces.
        var type = string.IsNullOrWhiteSpace(secret.Type) ? "SharedSecret" : secret.Type;
        // Created comes from the request when given, otherwise from timeProvider in UTC, which can
        // be replaced.
        return new Secret
        {
            Type = type,
            // Secrets are stored hashed, as the client secrets are.
            Value = DomainMappers.HashSecret(secret.Value, type.Replace(" ", "")),
            Description = secret.Description,
            Expiration = secret.Expiration,
            Created = secret.Created ?? timeProvider.GetUtcNow().UtcDateTime
        };
    }

    /// <summary>
    /// Returns null when viewing is allowed. Otherwise it records the refusal and returns the 401
    /// to send.
    /// </summary>
    private async Task<IActionResult> CheckView(string action)
    {
        var auth = await authorizationHandler.CanView(new DuendeApiResource());
        if (auth.IsAuthorized)
        {
            return null;
        }

        audit.RecordUnauthorizedFailure(action, Type, "", "");
        return Unauthorized(auth.FailureAdvice);
    }

    /// <summary>
    /// A null name audits the call against All. Otherwise the name becomes the identifier and the
    /// description names it.
    /// </summary>
    private void RecordListed(string name)
    {
        audit.RecordSuccess(AuditActions.ActionGetProtectedResource, Type, name ?? AuditResourceIdentifier.All, AuditResourceIdentifier.All,
            name is null
                ? new FormattedString(AuditDescriptions.SuccessGetProtectedResource, audit.GetResourceActor().DisplayName)
                : new FormattedString(AuditDescriptions.SuccessGetProtectedResourceByName, audit.GetResourceActor().DisplayName, name));
    }

    /// <summary>
    /// Finds the resource to change and checks the update permission on the stored resource; the
    /// second value is the response to return instead when the change may not go ahead.
    /// </summary>
    private async Task<(ApiResource found, IActionResult denied)> FindForUpdate(string id, string action)
    {
        // A blank id is answered with 400 before any lookup or permission check.
        if (string.IsNullOrWhiteSpace(id))
        {
            audit.RecordFailure(action, Type);
            return (null, BadRequest("id cannot be null"));
        }

        var found = await service.GetById(id);
        // An unknown id is judged against a blank resource, so authorization still runs first, and
        // only an authorized caller learns that the id does not exist.
        var auth = await authorizationHandler.CanUpdate(found ?? new DuendeApiResource());
        if (!auth.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(action, Type, id, found?.Name ?? "");
            return (null, Unauthorized(auth.FailureAdvice));
        }

        if (found is null)
        {
            audit.RecordFailure(action, Type, id, "");
            return (null, NotFound());
        }

        return (found, null);
    }

    /// <summary>
    /// Saves the whole resource, including any secret and scope lists changed in memory, and
    /// records exactly one success or failure. The response defaults to 204.
    /// </summary>
    private async Task<IActionResult> Save(ApiResource resource, string action, FormattedString success, IActionResult response = null)
    {
        var result = await service.Update(resource);
        if (!result.Succeeded)
        {
            audit.RecordFailure(action, Type, resource.Id, resource.DisplayName);
            return BadRequest(ErrorDto.FromIdentityResult(result));
        }

        audit.RecordSuccess(action, Type, resource.Id, resource.DisplayName, success);
        return response ?? NoContent();
    }
}

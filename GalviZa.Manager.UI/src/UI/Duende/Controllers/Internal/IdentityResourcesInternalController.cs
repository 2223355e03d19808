/*
 * Handles create, delete, lookup by id, listing and update of identity resources for callers that
 * reach this class through its interface. Each action first checks permission against a blank
 * DuendeIdentityResource, then validates its input, then calls IIdentityResourceService and maps
 * the outcome to an IActionResult. Delete and Update load the stored resource and run a second,
 * resource-specific permission check before changing anything. Each return path writes one audit
 * record. Success records include a FormattedString built from a message key, the acting user's
 * display name and, for create and update, text from the description service.
 */
using GalviZa.Manager.Auditing;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Mvc;
using CYDETRA.Audit;

namespace GalviZa.Manager.UI.Duende.Controllers.Internal;

/// <summary>
/// Each action checks permission, validates input, calls the service, and records exactly one audit
/// event before returning.
/// </summary>
// Reached through its interface only, not routed (the UI controller serves the routes).
[NonController]
public class IdentityResourcesInternalController(
    IIdentityResourceService service, IRecordAuditEventsService audit, IAuditDescriptionService descriptionService, IAuthorizationHandler authorizationHandler) : ControllerBase, IIdentityResourcesInternalController
{
    /// <summary>
    /// A null dependency makes construction throw, so the actions can use these fields without null
    /// checks.
    /// </summary>
    private readonly IIdentityResourceService service = service ?? throw new ArgumentNullException(nameof(service));
    private readonly IRecordAuditEventsService audit = audit ?? throw new ArgumentNullException(nameof(audit));
    private readonly IAuditDescriptionService descriptionService = descriptionService ?? throw new ArgumentException(nameof(descriptionService));
    private readonly IAuthorizationHandler authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));

    public async Task<IActionResult> Create(CreateIdentityResourceDto resource)
    {
        // No stored resource exists yet, so the check uses an empty one. It runs before the input
        // checks, so an unauthorized caller is refused whatever the input.
        var result = await authorizationHandler.CanCreate(new DuendeIdentityResource());
        if (!result.IsAuthorized)
        {
            // Empty id and name are recorded because no resource has been identified at this
            // point.
            audit.RecordUnauthorizedFailure("ActionCreateIdentityResource", AuditableResourceType.IdentityResource, "", "");
            return Unauthorized(result.FailureAdvice);
        }

        if (resource is null)
        {
            audit.RecordFailure("ActionCreateIdentityResource", AuditableResourceType.IdentityResource);
            return BadRequest("Resource cannot be null");
        }
        if (!ModelState.IsValid)
        {
            audit.RecordFailure("ActionCreateIdentityResource", AuditableResourceType.IdentityResource);
            // The body is an ErrorDto built from every model-state error, not just the first one.
            return BadRequest(ErrorDto.FromModelState(ModelState));
        }

        // The incoming DTO is mapped to the entity type before the service sees it. Failure is
        // read from the result's Succeeded flag, not from an exception.
        var identityResult = await service.Create(resource.ToDuendeIdentityResource());
        if (!identityResult.Succeeded)
        {
            audit.RecordFailure("ActionCreateIdentityResource", AuditableResourceType.IdentityResource);
            return BadRequest(ErrorDto.FromIdentityResult(identityResult));
        }

        // Reads the resource back by name to get its stored Id for the audit record and its Name
        // for the location of the new resource.
        var found = await service.GetByIdentityResourceName(resource.Name);
        audit.RecordSuccess(
        "ActionCreateIdentityResource",
        AuditableResourceType.IdentityResource,
        found.Id,
        found.DisplayName,
        new FormattedString("SuccessCreateIdentityResource", audit.GetResourceActor().DisplayName, found.DisplayName, descriptionService.BuildCreateDescription(resource)));
        // The location points to GetById on the IdentityResources controller, using the resource
        // name as the id. The body is a fixed message, not the created resource.
        return CreatedAtAction(nameof(GetById), "IdentityResources", new { id = found.Name }, "Identity Resource Successfully Created");
    }

    public async Task<IActionResult> Delete(string id)
    {
        // A coarse check on a blank resource comes first. The check specific to this resource can
        // only run after it is loaded below.
        var result = await authorizationHandler.CanView(new DuendeIdentityResource());
        if (!result.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionDeleteIdentityResource", AuditableResourceType.IdentityResource, "", "");
            return Unauthorized(result.FailureAdvice);
        }

        if (string.IsNullOrWhiteSpace(id))
        {
            audit.RecordFailure("ActionDeleteIdentityResource", AuditableResourceType.IdentityResource);
            return BadRequest("id cannot be null");
        }

        var resource = await service.GetById(id);
        if (resource is null)
        {
            audit.RecordFailure("ActionDeleteIdentityResource", AuditableResourceType.IdentityResource);
            // A missing resource returns the same 204 as a successful delete, so the caller can't
            // tell the two apart. The audit log still records a failure.
            return NoContent();
        }

        // Reuses result for a check against the loaded resource, so rules that depend on the
        // resource itself apply before deletion.
        result = await authorizationHandler.CanDelete(resource);
        if (!result.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionDeleteIdentityResource", AuditableResourceType.IdentityResource, resource.Id, resource.Name);
            return Unauthorized(result.FailureAdvice);
        }

        var identityResult = await service.Delete(resource.Id);
        if (!identityResult.Succeeded)
        {
            audit.RecordFailure("ActionDeleteIdentityResource", AuditableResourceType.IdentityResource, id, "");
            // Only the first error description is returned. If Errors is empty, the response body
            // is null.
            return BadRequest(identityResult.Errors.FirstOrDefault()?.Description);
        }

        // The audit uses the caller-supplied id, while the delete itself used resource.Id from the
        // stored record.
        audit.RecordSuccess("ActionDeleteIdentityResource",
                                    AuditableResourceType.IdentityResource,
                                    id,
                                    resource.DisplayName,
                                    new FormattedString("SuccessDeleteIdentityResource", audit.GetResourceActor().DisplayName, resource.DisplayName));
        return NoContent();
    }

    public async Task<IActionResult> GetById(string id)
    {
        var result = await authorizationHandler.CanView(new DuendeIdentityResource());              
        if (!result.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionGetByIdIdentityResource", AuditableResourceType.IdentityResource, "", "");
            return Unauthorized(result.FailureAdvice);
        }

        // The id is not checked for blank here. It goes straight to the service, and a null result
        // becomes 404.
        var found = await service.GetById(id);
        if (found is null)
        {
            audit.RecordFailure("ActionGetByIdIdentityResource", AuditableResourceType.IdentityResource, id, "");
            return NotFound();
        }

        audit.RecordSuccess(
            "ActionGetByIdIdentityResource",
            AuditableResourceType.IdentityResource,
            id,
            found.DisplayName,
            new FormattedString("SuccessGetByIdIdentityResource", audit.GetResourceActor().DisplayName, found.DisplayName));
        return Ok(found.ToDto());
    }

    /// <summary>
    /// A null name lists everything. Otherwise the filtering by name happens inside service.Get.
    /// </summary>
    public async Task<IActionResult> Get(string? name = null)
    {
        var result = await authorizationHandler.CanView(new DuendeIdentityResource());
        if (!result.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionGetIdentityResource", AuditableResourceType.IdentityResource, "", "");
            return Unauthorized(result.FailureAdvice);
        }

        var found = await service.Get(name);
        // The audit subject depends on the filter. With no name, both the id and the name fields
        // are All. With a name, that name is the id and All is the name.
        if (name is null)
        {
            audit.RecordSuccess("ActionGetIdentityResource", AuditableResourceType.IdentityResource,
                                AuditResourceIdentifier.All,
                                AuditResourceIdentifier.All,
                                   new FormattedString("SuccessGetIdentityResource", audit.GetResourceActor().DisplayName));
        }
        else
        {
            audit.RecordSuccess("ActionGetIdentityResource", AuditableResourceType.IdentityResource,
                                 name,
                                 AuditResourceIdentifier.All,
                                 new FormattedString("SuccessGetIdentityResourceByName", audit.GetResourceActor().DisplayName, name));
        }
        // Results are mapped to DTOs, then sorted by DisplayName and materialized into a list. For
        // example, display names "b","a" are returned as "a","b".
        return Ok(found.Select(x => x.ToDto()).OrderBy(o => o.DisplayName).ToList());
    }

    public async Task<IActionResult> Update(string id, IdentityResourceDto? resource = null)
    {
        var result = await authorizationHandler.CanView(new DuendeIdentityResource());
        if (!result.IsAuthorized)
        {
            // Unlike the other actions, this records the raw id even before it has been validated,
            // so it may be blank.
            audit.RecordUnauthorizedFailure("ActionUpdateIdentityResource", AuditableResourceType.IdentityResource, id, "");
            return Unauthorized(result.FailureAdvice);
        }

        if (string.IsNullOrWhiteSpace(id))
        {
            audit.RecordFailure("ActionUpdateIdentityResource", AuditableResourceType.IdentityResource);
            return BadRequest("id cannot be null");
        }
        if (resource is null)
        {
            audit.RecordFailure("ActionUpdateIdentityResource", AuditableResourceType.IdentityResource);
            return BadRequest("Resource cannot be null");
        }
        if (!ModelState.IsValid)
        {
            audit.RecordFailure("ActionUpdateIdentityResource", AuditableResourceType.IdentityResource);
            return BadRequest(ErrorDto.FromModelState(ModelState));
        }

        // The stored resource is needed both for the resource-specific permission check and as the
        // "before" side of the change description.
        var foundResource = await service.GetById(id);
        if(foundResource is null)
        {
            audit.RecordFailure("ActionUpdateIdentityResource", AuditableResourceType.IdentityResource);
            return NotFound();
        }

        result = await authorizationHandler.CanUpdate(foundResource);
        if (!result.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionUpdateIdentityResource", AuditableResourceType.IdentityResource, foundResource.Id, foundResource.Name);
            return Unauthorized(result.FailureAdvice);
        }

        // The route id is used only for lookup and auditing. The update receives just the mapped
        // DTO.
        var identityResult = await service.Update(resource.ToDuendeIdentityResource());

        if (!identityResult.Succeeded)
        {
            audit.RecordFailure("ActionUpdateIdentityResource", AuditableResourceType.IdentityResource, id, resource.DisplayName);
            return BadRequest(identityResult.Errors.FirstOrDefault()?.Description);
        }

        // The difference text compares the stored values read before the update with the incoming
        // DTO, so it describes what this call changed.
        audit.RecordSuccess("ActionUpdateIdentityResource", AuditableResourceType.IdentityResource,
                            id,
                            resource.DisplayName,
                            new FormattedString("SuccessUpdateIdentityResource", audit.GetResourceActor().DisplayName, resource.DisplayName, descriptionService.BuildUpdateDifferencesDescription(foundResource.ToDto(), resource)));
        return NoContent();
    }
}

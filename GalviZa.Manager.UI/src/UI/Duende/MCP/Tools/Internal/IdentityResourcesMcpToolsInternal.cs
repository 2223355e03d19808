/*
 * Exposes identity-resource operations as MCP tool entry points. Create, get and delete build
 * their inputs and hand off to the internal controller, which produces the HTTP-style result.
 * Update does its own work: it loads the stored resource and checks authorization. It then merges
 * only the non-null arguments onto a mapped copy, checks that any added claim type exists, and
 * saves. An audit event is recorded for each outcome.
 */
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.Auditing;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Duende.Controllers.Internal;
using Microsoft.AspNetCore.Mvc;
using ModelContextProtocol;
using CYDETRA.Audit;

namespace GalviZa.Manager.UI.Duende.MCP.Tools.Internal;

#region snippet_IdentityResource_McpTools_Internal

/// <summary>
/// MCP tool entry points. Create, get and delete pass straight to the internal controller, while
/// update merges only the supplied fields itself and audits each outcome.
/// </summary>
// Reached through its interface only, not routed (the MCP tools call it).
[NonController]
public class IdentityResourcesMcpToolsInternal : ControllerBase, IIdentityResourcesMcpToolsInternal
{
    private IIdentityResourcesInternalController _internalController;
    private IIdentityResourceService _identityResourceService;
    private IClaimTypeService _claimTypeService;
    private IRecordAuditEventsService _audit;
    private IAuditDescriptionService _descriptionService;
    private IAuthorizationHandler _authorizationHandler;

    public IdentityResourcesMcpToolsInternal(
        IIdentityResourcesInternalController internalController,
        IIdentityResourceService identityResourceService,
        IClaimTypeService claimTypeService,
        IRecordAuditEventsService audit,
        IAuditDescriptionService descriptionService,
        IAuthorizationHandler authorizationHandler)
    {
        _internalController = internalController;
        _identityResourceService = identityResourceService;
        _claimTypeService = claimTypeService;
        _audit = audit;
        _descriptionService = descriptionService;
        _authorizationHandler = authorizationHandler;
    }

    public async Task<IActionResult> CreateIdentityResource(
        string name,
        string? displayName,
        string? description,
        List<string>? allowedClaims)
    {
        // The model is passed to the controller unchanged, so any null arguments reach it as null.
        CreateIdentityResourceDto model = new CreateIdentityResourceDto
        {
            Name = name,
            DisplayName = displayName,
            Description = description,
            AllowedClaims = allowedClaims
        };
        return await _internalController.Create(model);
    }

    public async Task<IActionResult> UpdateIdentityResource(
        string id,
        string? name = null,
        string? displayName = null,
        string? description = null,
        bool? enabled = null,
        bool? required = null,
        bool? emphasize = null,
        bool? showInDiscoveryDocument = null,
        bool? nonEditable = null,
        List<string>? addAllowedClaims = null,
        List<string>? removeAllowedClaims = null)
    {
        // The id is rejected before any lookup, so the failure is audited with an empty id and
        // name.
        if (string.IsNullOrWhiteSpace(id))
        {
            _audit.RecordFailure("ActionUpdateIdentityResource", AuditableResourceType.IdentityResource, "", "");
            return BadRequest("id cannot be null");
        }

        IdentityResource? foundResource = await _identityResourceService.GetById(id);
        // Authorization runs before the not-found check, using an empty resource when none was
        // found. An unauthorized caller therefore gets Unauthorized whether or not the id exists.
        IAuthorizationResult authResult = await _authorizationHandler.CanUpdate(foundResource ?? new DuendeIdentityResource());
        if (!authResult.IsAuthorized)
        {
            _audit.RecordUnauthorizedFailure("ActionUpdateIdentityResource", AuditableResourceType.IdentityResource, foundResource?.Id, foundResource?.Name);
            return Unauthorized(authResult.FailureAdvice);
        }

        if (foundResource is null)
        {
            _audit.RecordFailure("ActionUpdateIdentityResource", AuditableResourceType.IdentityResource, "", "");
            return NotFound();
        }

        // Edits are applied to this mapped object, not to foundResource. foundResource is compared
        // with it at the end to describe what changed.
        DuendeIdentityResource updatingResource = foundResource.ToDto().ToDuendeIdentityResource();
        // A null argument keeps the stored value, so these fields cannot be cleared through this
        // tool. For example, description = null keeps the old text, while "" replaces it with an
        // empty string.
        updatingResource.Name = name ?? updatingResource.Name;
        updatingResource.DisplayName = displayName ?? updatingResource.DisplayName;
        updatingResource.Description = description ?? updatingResource.Description;
        updatingResource.Enabled = enabled ?? updatingResource.Enabled;
        updatingResource.Required = required ?? updatingResource.Required;
        updatingResource.Emphasize = emphasize ?? updatingResource.Emphasize;
        updatingResource.ShowInDiscoveryDocument = showInDiscoveryDocument ?? updatingResource.ShowInDiscoveryDocument;
        updatingResource.NonEditable = nonEditable ?? updatingResource.NonEditable;
        if (addAllowedClaims is not null && addAllowedClaims.Any())
        {
            if (updatingResource.UserClaims is null)
            {
                updatingResource.UserClaims = new List<string>();
            }

            foreach (string claim in addAllowedClaims)
            {
                // Claims already on the resource are skipped without a lookup. If a name appears
                // twice in addAllowedClaims, the first copy is added and the second is skipped.
                if (!updatingResource.UserClaims.Contains(claim))
                {
                    // make sure the claim exists...
                    IList<ClaimType>? claimTypes = await _claimTypeService.Get(claim, null);
                    // A claim is accepted only if the lookup returns a claim type whose Name
                    // matches exactly.
                    if (claimTypes is not null && claimTypes.Any() && claimTypes.Any(x => x.Name == claim))
                    {
                        updatingResource.UserClaims.Add(claim);
                    }
                    else
                    {
                        // This throws instead of returning BadRequest, and no audit event is
                        // recorded. Claims added earlier in the loop exist only on the in-memory
                        // object, because Update is never reached.
                        throw new McpException($"Claim type {claim} does not exist. Cannot add to Identity Resource.");
                    }
                }
            }
        }

        // Removal runs after addition, so a claim named in both lists ends up removed. Names that
        // are not present are ignored.
        if (removeAllowedClaims is not null && removeAllowedClaims.Any() && updatingResource.UserClaims is not null)
        {
            foreach (string claim in removeAllowedClaims)
            {
                if (updatingResource.UserClaims.Contains(claim))
                {
                    updatingResource.UserClaims.Remove(claim);
                }
            }
        }

        Microsoft.AspNetCore.Identity.IdentityResult result = await _identityResourceService.Update(updatingResource);
        if (!result.Succeeded)
        {
            // The failure is audited with the id and the updated display name.
            _audit.RecordFailure("ActionUpdateIdentityResource", AuditableResourceType.IdentityResource, id, updatingResource.DisplayName);
            Microsoft.AspNetCore.Identity.IdentityError? firstError = result.Errors.FirstOrDefault();
            // Only the first error's description is returned; if Errors is empty, this is null.
            return BadRequest(firstError?.Description);
        }

        // The success message includes the actor's display name and a description of the
        // differences between the updated and the original resource.
        _audit.RecordSuccess("ActionUpdateIdentityResource", AuditableResourceType.IdentityResource, id, updatingResource.DisplayName, new FormattedString("SuccessUpdateIdentityResource", _audit.GetResourceActor().DisplayName, updatingResource.DisplayName, _descriptionService.BuildUpdateDifferencesDescription(updatingResource.ToDto(), foundResource.ToDto())));

        return NoContent();
    }

    /// <summary>
    /// Lookup by name, lookup by id and delete pass straight through to the internal controller
    /// without their own audit or authorization steps here.
    /// </summary>
    public async Task<IActionResult> GetIdentityResources(string name) =>
        await _internalController.Get(name);

    public async Task<IActionResult> GetIdentityResourceById(string id) =>
        await _internalController.GetById(id);

    public async Task<IActionResult> DeleteIdentityResource(string id) =>
        await _internalController.Delete(id);
}

#endregion

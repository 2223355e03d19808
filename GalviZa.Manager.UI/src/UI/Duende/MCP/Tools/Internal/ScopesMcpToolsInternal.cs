using GalviZa.Manager.Auditing;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Duende.Controllers.Internal;
using Microsoft.AspNetCore.Mvc;
using ModelContextProtocol;
using CYDETRA.Audit;

namespace GalviZa.Manager.UI.Duende.MCP.Tools.Internal;

/// <summary>
/// MCP tool entry points for scopes. Create goes through the protected resource's internal
/// controller (the scope is made and listed on that resource); update merges only the supplied
/// fields; each other action checks permission and audits its outcome.
/// </summary>
// Reached through its interface only, not routed (the MCP tools call it).
[NonController]
public class ScopesMcpToolsInternal : ControllerBase, IScopesMcpToolsInternal
{
    private IProtectedResourcesInternalController _protectedResourcesInternalController;
    private IApiResourceService _apiResourceService;
    private IScopesService _scopesService;
    private IClaimTypeService _claimTypeService;
    private IRecordAuditEventsService _audit;
    private IAuditDescriptionService _descriptionService;
    private IAuthorizationHandler _authorizationHandler;

    public ScopesMcpToolsInternal(
        IProtectedResourcesInternalController protectedResourcesInternalController,
        IApiResourceService apiResourceService,
        IScopesService scopesService,
        IClaimTypeService claimTypeService,
        IRecordAuditEventsService audit,
        IAuditDescriptionService descriptionService,
        IAuthorizationHandler authorizationHandler)
    {
        _protectedResourcesInternalController = protectedResourcesInternalController;
        _apiResourceService = apiResourceService;
        _scopesService = scopesService;
        _claimTypeService = claimTypeService;
        _audit = audit;
        _descriptionService = descriptionService;
        _authorizationHandler = authorizationHandler;
    }

    /// <summary>
    /// No input check, permission test or audit entry is made here. AddScope receives the model,
    /// and its result is returned unchanged. Claims and properties start as empty lists, not null.
    /// </summary>
    public async Task<IActionResult> CreateScope(
        string protectedResourceId,
        string name,
        string displayName,
        string description)
    {
        // Shown in the discovery document, as the identity server's own scopes are by default.
        ScopeDto model = new ScopeDto
        {
            Name = name,
            DisplayName = displayName,
            Description = description,
            ShowInDiscoveryDocument = true,
            UserClaims = new List<string>(),
            Properties = new List<PropertyDto>()
        };
        return await _protectedResourcesInternalController.AddScope(protectedResourceId, model);
    }

    /// <summary>
    /// Looks the scope up by name and merges the supplied fields. The name itself cannot be
    /// changed, since no argument sets it. Null keeps a field, and any other value replaces it.
    /// </summary>
    public async Task<IActionResult> UpdateScope(
        string name,
        string? displayName = null,
        string? description = null,
        bool? required = null,
        bool? showInDiscoveryDocument = null,
        bool? emphasize = null,
        List<string>? addAllowedClaims = null,
        List<string>? removeAllowedClaims = null)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            _audit.RecordFailure(AuditActions.ActionUpdateScope, AuditableResourceType.Scope, "", "");
            return BadRequest("name cannot be null");
        }

        Scope? foundScope = await _apiResourceService.GetScopeByName(name);
        // As for the resources, permission is checked before the not-found test.
        IAuthorizationResult authResult = await _authorizationHandler.CanUpdate(foundScope ?? new DuendeScope());
        if (!authResult.IsAuthorized)
        {
            // The denial is audited under the requested name, with the stored display name when
            // the scope exists.
            _audit.RecordUnauthorizedFailure(AuditActions.ActionUpdateScope, AuditableResourceType.Scope, name, foundScope?.DisplayName ?? "");
            return Unauthorized(authResult.FailureAdvice);
        }

        if (foundScope is null)
        {
            _audit.RecordFailure(AuditActions.ActionUpdateScope, AuditableResourceType.Scope, name, "");
            return NotFound();
        }

        // foundScope stays the "before" side of the audit difference; the edits go to updatingScope.
        DuendeScope updatingScope = foundScope.ToDto().ToDuendeScope();
        updatingScope.DisplayName = displayName ?? updatingScope.DisplayName;
        updatingScope.Description = description ?? updatingScope.Description;
        updatingScope.Required = required ?? updatingScope.Required;
        updatingScope.ShowInDiscoveryDocument = showInDiscoveryDocument ?? updatingScope.ShowInDiscoveryDocument;
        updatingScope.Emphasize = emphasize ?? updatingScope.Emphasize;

        // Claims already present are skipped; a claim type that does not exist aborts the update.
        if (addAllowedClaims is not null && addAllowedClaims.Any())
        {
            foreach (string claim in addAllowedClaims)
            {
                if (!updatingScope.UserClaims.Contains(claim))
                {
                    // A null result from Get is treated like no match. As in the resource update,
                    // the exception leaves no audit entry and nothing is saved.
                    IList<ClaimType>? claimTypes = await _claimTypeService.Get(claim, null);
                    if (claimTypes is null || !claimTypes.Any(x => x.Name == claim))
                    {
                        throw new McpException($"Claim type {claim} does not exist. Cannot add to Scope.");
                    }

                    updatingScope.UserClaims.Add(claim);
                }
            }
        }

        // Removals run after additions, so a claim in both lists ends up removed.
        if (removeAllowedClaims is not null && removeAllowedClaims.Any())
        {
            foreach (string claim in removeAllowedClaims)
            {
                // Removing a claim that is not on the scope does nothing, so unlike the resource
                // update no Contains test comes first.
                updatingScope.UserClaims.Remove(claim);
            }
        }

        Microsoft.AspNetCore.Identity.IdentityResult result = await _apiResourceService.UpdateScope(updatingScope);
        if (!result.Succeeded)
        {
            _audit.RecordFailure(AuditActions.ActionUpdateScope, AuditableResourceType.Scope, name, updatingScope.DisplayName);
            // Only the first error description is returned, or null when there are none.
            return BadRequest(result.Errors.FirstOrDefault()?.Description);
        }

        _audit.RecordSuccess(AuditActions.ActionUpdateScope, AuditableResourceType.Scope, name, updatingScope.DisplayName,
            new FormattedString(AuditDescriptions.SuccessUpdateScope, _audit.GetResourceActor().DisplayName, updatingScope.DisplayName,
                _descriptionService.BuildUpdateDifferencesDescription(updatingScope.ToDto(), foundScope.ToDto())));

        return NoContent();
    }

    /// <summary>
    /// Loads every scope and filters in memory. A blank but non-null name skips the filter, yet it
    /// is still audited as a by-name search under that blank value.
    /// </summary>
    public async Task<IActionResult> GetScopes(string? name = null)
    {
        List<LightweightScope> scopes = await _scopesService.GetAll();
        if (!string.IsNullOrWhiteSpace(name))
        {
            // This is a case-insensitive substring match on Name or DisplayName, and a null
            // DisplayName counts as no match. For example, "read" matches a scope named
            // "api.READ".
            scopes = scopes.Where(x => x.Name.Contains(name, StringComparison.OrdinalIgnoreCase) ||
                                       (x.DisplayName?.Contains(name, StringComparison.OrdinalIgnoreCase) ?? false)).ToList();
        }

        // One permission decision covers the list, made against the first match or an empty scope.
        IAuthorizationResult authResult = await _authorizationHandler.CanView(scopes.FirstOrDefault() as IAuthorizationResource ?? new DuendeLightweightScope());
        if (!authResult.IsAuthorized)
        {
            _audit.RecordUnauthorizedFailure(AuditActions.ActionGetScopes, AuditableResourceType.Scope, AuditResourceIdentifier.All, AuditResourceIdentifier.All);
            return Unauthorized(authResult.FailureAdvice);
        }

        _audit.RecordSuccess(AuditActions.ActionGetScopes, AuditableResourceType.Scope, name ?? AuditResourceIdentifier.All, name ?? AuditResourceIdentifier.All,
            name is null
                ? new FormattedString(AuditDescriptions.SuccessGetScopes, _audit.GetResourceActor().DisplayName)
                : new FormattedString(AuditDescriptions.SuccessGetScopesByName, _audit.GetResourceActor().DisplayName, name));

        // Results are sorted by Name with the default, culture-sensitive string comparer, whereas
        // resources are sorted by display name.
        return Ok(scopes.OrderBy(x => x.Name).Select(x => x.ToDto()).ToList());
    }

    /// <summary>
    /// Checks that the scope exists and may be viewed, then returns one page of its clients. page
    /// and pageSize go to Pagination as given, with no range check here. The audit action is the
    /// one used for reading a scope by name.
    /// </summary>
    public async Task<IActionResult> GetClientsByScope(string name, int page = 1, int pageSize = 25)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            _audit.RecordFailure(AuditActions.ActionGetScopeByName, AuditableResourceType.Scope, "", "");
            return BadRequest("name cannot be null");
        }

        Scope? foundScope = await _apiResourceService.GetScopeByName(name);
        IAuthorizationResult authResult = await _authorizationHandler.CanView(foundScope ?? new DuendeScope());
        if (!authResult.IsAuthorized)
        {
            _audit.RecordUnauthorizedFailure(AuditActions.ActionGetScopeByName, AuditableResourceType.Scope, name, foundScope?.DisplayName ?? "");
            return Unauthorized(authResult.FailureAdvice);
        }

        if (foundScope is null)
        {
            _audit.RecordFailure(AuditActions.ActionGetScopeByName, AuditableResourceType.Scope, name, "");
            return NotFound();
        }

        // Clients are queried by the requested name, not by anything read from foundScope.
        PagedResult<DuendeLightweightClient> clients = await _scopesService.GetClientsForScopePaginated(name, new Pagination(page, pageSize));
        _audit.RecordSuccess(AuditActions.ActionGetScopeByName, AuditableResourceType.Scope, name, foundScope.DisplayName,
            new FormattedString(AuditDescriptions.SuccessGetScopeByName, _audit.GetResourceActor().DisplayName, foundScope.DisplayName));

        return Ok(clients);
    }

    public async Task<IActionResult> DeleteScope(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            _audit.RecordFailure(AuditActions.ActionDeleteScope, AuditableResourceType.Scope, "", "");
            return BadRequest("name cannot be null");
        }

        Scope? foundScope = await _apiResourceService.GetScopeByName(name);
        IAuthorizationResult authResult = await _authorizationHandler.CanDelete(foundScope ?? new DuendeScope());
        if (!authResult.IsAuthorized)
        {
            _audit.RecordUnauthorizedFailure(AuditActions.ActionDeleteScope, AuditableResourceType.Scope, name, foundScope?.DisplayName ?? "");
            return Unauthorized(authResult.FailureAdvice);
        }

        if (foundScope is null)
        {
            // A missing scope gets the same 204 as a deleted one; it is audited as a failure.
            _audit.RecordFailure(AuditActions.ActionDeleteScope, AuditableResourceType.Scope, name, "");
            return NoContent();
        }

        // foundScope.DisplayName is read before the delete and still names the scope in the audit
        // entries that follow.
        Microsoft.AspNetCore.Identity.IdentityResult result = await _apiResourceService.DeleteScope(name);
        if (!result.Succeeded)
        {
            _audit.RecordFailure(AuditActions.ActionDeleteScope, AuditableResourceType.Scope, name, foundScope.DisplayName);
            return BadRequest(result.Errors.FirstOrDefault()?.Description);
        }

        _audit.RecordSuccess(AuditActions.ActionDeleteScope, AuditableResourceType.Scope, name, foundScope.DisplayName,
            new FormattedString(AuditDescriptions.SuccessDeleteScope, _audit.GetResourceActor().DisplayName, foundScope.DisplayName));

        return NoContent();
    }
}

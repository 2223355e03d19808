/*
 * Exposes create, update, list, get and delete operations on protected API resources to MCP tool
 * callers, returning MVC results such as BadRequest, Unauthorized, NotFound, Ok, CreatedAtAction
 * and NoContent. Every operation except delete follows the same path: validate input, load or
 * build a DuendeApiResource, ask the authorization handler, call the API resource service, then
 * write a failure, unauthorized or success audit entry before returning. Delete is handed straight
 * to the internal protected resources controller. Secrets supplied by callers are hashed and given
 * a thirty-day expiry taken from the injected clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.Auditing;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Duende.Controllers.Internal;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ModelContextProtocol;
using CYDETRA.Audit;

namespace GalviZa.Manager.UI.Duende.MCP.Tools.Internal;

/// <summary>
/// Backs the protected resource MCP tools. Each action records an audit entry for a permission
/// denial, a failed step or a success, and returns an MVC result rather than writing to the
/// response itself.
/// </summary>
// Reached through its interface only, not routed (the MCP tools call it).
[NonController]
public class ProtectedResourcesMcpToolsInternal : ControllerBase, IProtectedResourcesMcpToolsInternal
    {
        
        /// <summary>
        /// Used only by DeleteProtectedResource, whose result is passed back unchanged.
        /// </summary>
        private IProtectedResourcesInternalController _internalController;
        private IApiResourceService _apiResourceService;
        private IClaimTypeService _claimTypeService;
        private IRecordAuditEventsService _audit;
        private IAuditDescriptionService _auditDescription;
        private IAuthorizationHandler _authorizationHandler;
        /// <summary>
        /// Supplies the current UTC time for secret expiry; as an injected clock it can be
        /// replaced, for example in tests.
        /// </summary>
        private TimeProvider _timeProvider;
        
        /// <summary>
        /// All seven dependencies are stored once here and are not reassigned by the methods below.
        /// </summary>
        public ProtectedResourcesMcpToolsInternal(IProtectedResourcesInternalController internalController
            , IApiResourceService apiResourceService
            , IClaimTypeService claimTypeService
            , IRecordAuditEventsService audit
            , IAuditDescriptionService auditDescription
            , IAuthorizationHandler authorizationHandler
            , TimeProvider timeProvider)
        {
            _internalController = internalController;
            _apiResourceService = apiResourceService;
            _claimTypeService = claimTypeService;
            _audit = audit;
            _auditDescription = auditDescription;
            _authorizationHandler = authorizationHandler;
            _timeProvider = timeProvider;
        }
        
        /// <summary>
        /// Validates the name, checks create permission, attaches hashed secrets, creates the
        /// resource, then looks it up again by name for the audit entry and the Created response.
        /// allowedClaims becomes UserClaims as given; unlike the update path, these claim types are
        /// not checked against the claim type service.
        /// </summary>
        public async Task<IActionResult> CreateProtectedResource(string name,
            string displayName,
            string description,
            List<string>? allowedClaims = null,
            List<string>? secrets = null)
        {
            // Empty or whitespace-only names stop here with an audit failure that carries no
            // resource id or name, since nothing has been stored.
            if (string.IsNullOrWhiteSpace(name))
            {
                _audit.RecordFailure( "ActionCreateProtectedResource", AuditableResourceType.ProtectedResource, "", "");
                return BadRequest("Resource name cannot be null");
            }

            // A name such as "orders api" is rejected here because it contains a space.
            if (name.Contains(' '))
            {
                _audit.RecordFailure( "ActionCreateProtectedResource", AuditableResourceType.ProtectedResource, "", "");
                return BadRequest("Resource id cannot contain whitespace");
            }

            DuendeApiResource serviceResource = new DuendeApiResource
            {
                Name = name,
                DisplayName = displayName,
                Description = description,
                UserClaims = allowedClaims
            };
            
            // Authorization runs on the unsaved resource, so the handler sees the requested name
            // and claims before any secret is attached or anything is stored.
            var authResult = await _authorizationHandler.CanCreate(serviceResource);
            if (!authResult.IsAuthorized)
            {
                _audit.RecordUnauthorizedFailure( "ActionCreateProtectedResource",
                    AuditableResourceType.ProtectedResource,
                    "", "");

                return Unauthorized(authResult.FailureAdvice);
            }

            // Each plain-text secret is hashed as a SharedSecret before it joins the resource. Its
            // expiry is thirty days from now, so a secret added at 09:00 UTC expires at 09:00 UTC
            // thirty days later.
            if (secrets != null && secrets.Any())
            {
                foreach (var secret in secrets)
                {
                    serviceResource.ApiSecrets.Add(new Secret
                    {
                        Value = DomainMappers.HashSecret(secret, "SharedSecret"),
                        Type = "SharedSecret",
                        Description = "Secret provided throw MCP. Do not use in production.",
                        Expiration = _timeProvider.GetUtcNow().DateTime.AddDays(30),
                    });
                }
            }

            // A failed create returns the service errors wrapped in an ErrorDto and is audited
            // without an id, because no stored record was confirmed.
            var res = await _apiResourceService.Create(serviceResource);
            if (!res.Succeeded)
            {
                _audit.RecordFailure( "ActionCreateProtectedResource", AuditableResourceType.ProtectedResource, "", "");
                return BadRequest(ErrorDto.FromIdentityResult(res));
            }

            // The stored resource is looked up by name, so the audit entry and the Created
            // response use the values the service saved, including its Id.
            var foundResource = await _apiResourceService.GetByApiResourceName(name);
            
            _audit.RecordSuccess("ActionCreateProtectedResource", AuditableResourceType.ProtectedResource,
                foundResource.Id,
                foundResource.DisplayName,
                new FormattedString("SuccessCreateProtectedResource", _audit.GetResourceActor().DisplayName,
                    foundResource.DisplayName, _auditDescription.BuildCreateDescription(serviceResource)));

            // The Location points at the GetById action of the ProtectedResources controller,
            // keyed by the resource name rather than the Id.
            return CreatedAtAction("GetById", "ProtectedResources", new { id = foundResource.Name },  "Protected Resource Successfully Created.");
        }
        
        /// <summary>
        /// Applies a partial update: each null argument leaves that property as stored, and the
        /// list arguments add or remove individual claims, scopes or secrets. For example, passing
        /// only id and displayName "Orders API" changes just the display name.
        /// </summary>
        public async Task<IActionResult> UpdateProtectedResource(string id,
            string? name = null,
            string? displayName = null,
            string? description = null,
            bool? enabled = null,
            bool? requireResourceIndicator = null,
            List<string>? addAllowedClaims = null,
            List<string>? removeAllowedClaims = null,
            List<string>? addScopes = null,
            List<string>? removeScopes = null,
            List<string>? secrets = null)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                _audit.RecordFailure( "ActionUpdateProtectedResource", AuditableResourceType.ProtectedResource, "", "");
                return BadRequest("id cannot be null");
            }
            
            var foundResource = await _apiResourceService.GetById(id);

            // When the id matches nothing, authorization is still asked about an empty resource. A
            // caller the handler refuses therefore gets Unauthorized for both existing and missing
            // ids; only an authorized caller reaches the NotFound branch.
            var authResult = await _authorizationHandler.CanUpdate(foundResource ?? new DuendeApiResource());

            if (!authResult.IsAuthorized)
            {
                _audit.RecordUnauthorizedFailure( "ActionUpdateProtectedResource",
                    AuditableResourceType.ProtectedResource,
                    foundResource?.Id ?? "", foundResource?.Name ?? "");

                return Unauthorized(authResult.FailureAdvice);
            }
            
            
            if (foundResource == null)
            {
                _audit.RecordFailure( "ActionUpdateProtectedResource", AuditableResourceType.ProtectedResource, "", "");
                return NotFound();
            }

            // Edits go to the resource returned by ToDuendeApiResource, while foundResource stays
            // the baseline for the audit difference written after the save.
            var updatingResource = foundResource.ToDuendeApiResource();
            updatingResource.Name = name ?? updatingResource.Name;
            updatingResource.DisplayName = displayName ?? updatingResource.DisplayName;
            updatingResource.Description = description ?? updatingResource.Description;
            updatingResource.Enabled = enabled ?? updatingResource.Enabled;
            updatingResource.RequireResourceIndicator = requireResourceIndicator ?? updatingResource.RequireResourceIndicator;

            if (addAllowedClaims != null && addAllowedClaims.Any())
            {
                foreach (var claim in addAllowedClaims)
                {
                    // Claims already present are skipped, so repeating a claim adds it once.
                    if (!updatingResource.UserClaims.Contains(claim))
                    {
                        // The lookup result is searched for an exact name match. A missing claim
                        // type throws McpException, which leaves the method before Update is
                        // called and without an audit entry.
                        var allClaimTypes = await _claimTypeService.Get(claim);
                        if (!allClaimTypes.Any() || !allClaimTypes.Any(x => x.Name == claim))
                        {
                            throw new McpException(
                                $"Claim type {claim} does not exist. Cannot add to Protected Resource.");
                        }

                        updatingResource.UserClaims.Add(claim);
                    }
                }
            }
            
            // Removals run after additions, so a claim listed in both addAllowedClaims and
            // removeAllowedClaims ends up absent; names that are not present are ignored.
            if (removeAllowedClaims != null && removeAllowedClaims.Any())
            {
                foreach (var claim in removeAllowedClaims)
                {
                    if (updatingResource.UserClaims.Contains(claim))
                    {
                        updatingResource.UserClaims.Remove(claim);
                    }
                }
            }
            
            // Unlike claims, scopes are added without checking that they exist; only duplicates
            // are skipped.
            if (addScopes != null && addScopes.Any())
            {
                foreach (var scope in addScopes)
                {
                    if (!updatingResource.Scopes.Contains(scope))
                    {
                        updatingResource.Scopes.Add(scope);
                    }
                }
            }
            
            // As with claims, removal follows addition, so a scope in both lists is removed.
            if (removeScopes != null && removeScopes.Any())
            {
                foreach (var scope in removeScopes)
                {
                    if (updatingResource.Scopes.Contains(scope))
                    {
                        updatingResource.Scopes.Remove(scope);
                    }
                }
            }
            
            // Existing secrets are kept and new ones appended, each hashed with a thirty-day
            // expiry as in create.
            if (secrets != null && secrets.Any())
            {
                foreach (var secret in secrets)
                {
                    updatingResource.ApiSecrets.Add(new Secret()
                    {
                        Value = DomainMappers.HashSecret(secret, "SharedSecret"),
                        Type = "SharedSecret",
                        Description = "Secret provided throw MCP. Do not use in production.",
                        Expiration = _timeProvider.GetUtcNow().DateTime.AddDays(30),
                    });
                }
            }
            
            // On failure only the first error description is returned, and the audit entry carries
            // the id and the edited display name.
            var res = await _apiResourceService.Update( updatingResource);
            if (!res.Succeeded)
            {
                _audit.RecordFailure( "ActionUpdateProtectedResource", AuditableResourceType.ProtectedResource, id, updatingResource.DisplayName);
                return BadRequest(res.Errors.FirstOrDefault()?.Description);
            }
                

            // Scopes are read after the save and passed to both DTOs, whose differences form the
            // audit description.
            var scopes = await _apiResourceService.GetScopesForResource(updatingResource);
            _audit.RecordSuccess("ActionUpdateProtectedResource", AuditableResourceType.ProtectedResource,
                id,
                updatingResource.DisplayName,
                new FormattedString("SuccessUpdateProtectedResource",
                    _audit.GetResourceActor().DisplayName, updatingResource.DisplayName,
                    _auditDescription.BuildUpdateDifferencesDescription(updatingResource.ToDto(scopes, false),
                        foundResource.ToDto(scopes, false))));

            return NoContent();
        }

        /// <summary>
        /// Lists resources matching the optional name, or all resources when name is null.
        /// Permission is checked against the first result, or against an empty resource when the
        /// list is empty, and the audit entry is written before the DTOs are built. Each resource
        /// costs one extra scope lookup, and the list is returned sorted by display name.
        /// </summary>
        public async Task<IActionResult> GetProtectedResources(string? name)
        {
            var resources = await _apiResourceService.Get(name);
            
            var authResult = await _authorizationHandler.CanView(resources.FirstOrDefault() ?? new DuendeApiResource());
            if (!authResult.IsAuthorized)
            {
                _audit.RecordUnauthorizedFailure( "ActionGetProtectedResource",
                    AuditableResourceType.ProtectedResource,
                    AuditResourceIdentifier.All, AuditResourceIdentifier.All);

                return Unauthorized(authResult.FailureAdvice);
            }

            // A name filter is audited under that name; without one, the entry uses the All
            // identifier for both id and name.
            if (name != null)
            {
                _audit.RecordSuccess("ActionGetProtectedResource", AuditableResourceType.ProtectedResource,
                    name,
                    name,
                    new FormattedString("SuccessGetProtectedResourceByName",
                        _audit.GetResourceActor().DisplayName, name));
            }
            else
            {
                _audit.RecordSuccess("ActionGetProtectedResource", AuditableResourceType.ProtectedResource,
                    AuditResourceIdentifier.All,
                    AuditResourceIdentifier.All,
                    new FormattedString("SuccessGetProtectedResource",
                        _audit.GetResourceActor().DisplayName));
            }

            var resourcesDtos = new List<ProtectedResourceDto>();
            foreach (var apiResource in resources)
            {
                var scopes = await _apiResourceService.GetScopesForResource(apiResource);
                resourcesDtos.Add(apiResource.ToDto(scopes, true));
            }

            return Ok(resourcesDtos.OrderBy(o => o.DisplayName).ToList());
        }

        /// <summary>
        /// Authorization runs before the not-found check, so an unauthorized caller gets
        /// Unauthorized whether or not the id exists; that audit entry keeps the requested id with
        /// an empty name.
        /// </summary>
        public async Task<IActionResult> GetProtectedResourceById(string id)
        {
            var resource = await _apiResourceService.GetById(id);
            
            var authResult = await _authorizationHandler.CanView(resource ?? new DuendeApiResource());
            if (!authResult.IsAuthorized)
            {
                _audit.RecordUnauthorizedFailure( "ActionGetByIdProtectedResource",
                    AuditableResourceType.ProtectedResource,
                    id, "");

                return Unauthorized(authResult.FailureAdvice);
            }
            
            
            if (resource == null)
            {
                _audit.RecordFailure( "ActionGetByIdProtectedResource", AuditableResourceType.ProtectedResource, id, "");
                return NotFound();
            }

            // Scopes are loaded only once the resource is confirmed, and the DTO is built with the
            // same true flag as in the list operation.
            var scopes = await _apiResourceService.GetScopesForResource(resource);
            _audit.RecordSuccess("ActionGetByIdProtectedResource", AuditableResourceType.ProtectedResource,
                id,
                resource.DisplayName,
                new FormattedString("SuccessGetByIdProtectedResource",
                    _audit.GetResourceActor().DisplayName, resource.DisplayName));
            return Ok(resource.ToDto(scopes, true));
        }

        /// <summary>
        /// Forwards the id to the internal controller and returns its result unchanged; this method
        /// adds no validation, authorization check or audit entry of its own.
        /// </summary>
        public async Task<IActionResult> DeleteProtectedResource(string id)
        {
            var dtoRes = await _internalController.Delete(id);

            return dtoRes;
        }
    }

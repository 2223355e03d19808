/*
 * Exposes claim-type operations as internal tool methods, mostly by forwarding arguments to the
 * internal claim types controller and returning its action result unchanged. Update is the
 * exception: it loads the claim type through the claim type service, runs the authorization
 * handler, merges the supplied values over the stored ones, saves through the service and records
 * audit events itself. In that method the checks run in a fixed order: blank id, lookup,
 * authorization, then not-found. A caller without permission therefore gets Unauthorized whether
 * or not the id exists.
 */
using System.ComponentModel;
using GalviZa.Manager.Auditing;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Mappers;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Controllers.Internal;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using Cydetra.CustomIdentity.Exceptions;

namespace GalviZa.Manager.UI.MCP.Tools.Internal;

public class ClaimTypesMcpToolInternal : Controllers.IdentityStoreController, IClaimTypesMcpToolInternal
{
    /// <summary>
    /// Used by every operation except UpdateClaimType. The four fields below it are used only by
    /// UpdateClaimType and ValidateValueType.
    /// </summary>
    private IClaimTypesInternalController _claimTypesController;
    private IClaimTypeService _service;
    private IRecordAuditEventsService _auditService;
    private IAuditDescriptionService _auditDescriptionService;
    private IAuthorizationHandler _authorizationHandler;

    public ClaimTypesMcpToolInternal(IClaimTypesInternalController claimTypesInternalController, IClaimTypeService service, ILogger<ClaimTypesMcpToolInternal> logger, IRecordAuditEventsService audit, IAuditDescriptionService auditDescription, IAuthorizationHandler authorizationHandler, IAdminUIConfiguration adminUiConfiguration) : base(adminUiConfiguration, logger)
    {
        _claimTypesController = claimTypesInternalController;
        _service = service;
        _auditService = audit;
        _auditDescriptionService = auditDescription;
        _authorizationHandler = authorizationHandler;
    }

    /// <summary>
    /// Builds the create DTO with required defaulting to false and userEditable to true. Any
    /// validation, authorization and auditing for creation happen in the controller's Create.
    /// </summary>
    public async Task<IActionResult> CreateClaimType(string name, string? displayName = null, string? description = null, bool required = false, string? valueType = null, string? rule = null, string? ruleValidationFailureDescription = null, bool userEditable = true, List<string>? allowedValues = null)
    {
        CreateClaimTypeDto createClaimType = new()
        {
            Name = name,
            DisplayName = displayName,
            Description = description,
            Required = required,
            ValueType = valueType,
            Rule = rule,
            RuleValidationFailureDescription = ruleValidationFailureDescription,
            UserEditable = userEditable,
            AllowedValues = allowedValues
        };
        return await _claimTypesController.Create(createClaimType);
    }

    public async Task<IActionResult> DeleteClaimType(string id)
    {
        var actionResult = await _claimTypesController.Delete(id);
        return actionResult;
    }

    /// <summary>
    /// Name and sort pass through as given, so the controller decides how a null or unknown sort is
    /// handled.
    /// </summary>
    public async Task<IActionResult> GetClaimTypes(string? name = null, string? sort = null)
    {
        var actionResult = await _claimTypesController.Get(name, sort);
        return actionResult;
    }

    public async Task<IActionResult> GetClaimTypeAllowedValues(string id, string? query = null, int? threshold = null)
    {
        var actionResult = await _claimTypesController.GetClaimTypeAllowedValues(id, query, threshold);
        return actionResult;
    }

    public async Task<IActionResult> GetClaimTypeById(string id)
    {
        var actionResult = await _claimTypesController.GetById(id);
        return actionResult;
    }

    /// <summary>
    /// Partial update in which each null argument keeps the stored value. Because of this, a field
    /// cannot be cleared to null here. Booleans are nullable so that "not supplied" differs from
    /// false.
    /// </summary>
    public async Task<IActionResult> UpdateClaimType(
        string id,
        string? name = null,
        string? displayName = null,
        string? description = null,
        bool? required = null,
        string? valueType = null,
        string? rule = null,
        string? ruleValidationFailureDescription = null,
        bool? userEditable = null,
        List<string>? allowedValues = null)
    {
        // A blank id is audited as a failure with empty resource id and name, because no claim
        // type can be looked up.
        if (string.IsNullOrWhiteSpace(id))
        {
            _auditService.RecordFailure(AuditActions.ActionUpdateClaimType, AuditableResourceType.ClaimType, "", "");
            return BadRequest("id cannot be null");
        }

        ClaimType foundClaimType;
        // A missing claim type becomes null instead of an exception, so the authorization check
        // still runs before not-found is reported.
        try
        {
            foundClaimType = await _service.GetById(id);
        }
        catch (ClaimTypeNotFoundException)
        {
            foundClaimType = null;
        }

        // When nothing was found, an empty ClaimType is passed so the handler still decides.
        IAuthorizationResult authorizationResult = await _authorizationHandler.CanUpdate(foundClaimType ?? new ClaimType());
        if (!authorizationResult.IsAuthorized)
        {
            _auditService.RecordUnauthorizedFailure(AuditActions.ActionUpdateClaimType,
                AuditableResourceType.ClaimType, foundClaimType?.Id, foundClaimType?.Name);
            return Unauthorized(authorizationResult.FailureAdvice);
        }

        if (foundClaimType == null)
        {
            _auditService.RecordFailure(AuditActions.ActionUpdateClaimType, AuditableResourceType.ClaimType, id,
                string.Empty, (CYDETRA.Audit.FormattedString)$"Claim type with id {id} not found.");
            return NotFound($"Claim type with id {id} not found.");
        }

        // The edited object is built by mapping through the DTO. foundClaimType remains the source
        // for unchanged fields and the "before" side of the audit difference.
        ClaimType newClaimType = foundClaimType.ToDto().ToClaimType();
        newClaimType.Name = name ?? foundClaimType.Name;
        newClaimType.DisplayName = displayName ?? foundClaimType.DisplayName;
        newClaimType.Description = description ?? foundClaimType.Description;
        newClaimType.Required = required ?? foundClaimType.Required;
        // An unknown value type makes ValidateValueType throw ArgumentException here. That
        // exception leaves the method before Update runs and before any audit event is recorded.
        newClaimType.ValueType = valueType != null ? ValidateValueType(valueType) : foundClaimType.ValueType;
        newClaimType.Rule = rule ?? foundClaimType.Rule;
        newClaimType.RuleValidationFailureDescription = ruleValidationFailureDescription ?? foundClaimType.RuleValidationFailureDescription;
        newClaimType.UserEditable = userEditable ?? foundClaimType.UserEditable;
        // A supplied list replaces the stored list completely and is not merged with it. For
        // example, ["a"] over ["b","c"] leaves only ["a"].
        newClaimType.AllowedValues = allowedValues ?? foundClaimType.AllowedValues;

        ClaimType editedClaimType = await _service.Update(newClaimType);
        // The audit description compares the stored claim type with the merged object that was
        // sent to Update, not with the object the service returned.
        _auditService.RecordSuccess(
            AuditActions.ActionUpdateClaimType,
            AuditableResourceType.ClaimType,
            newClaimType.Id,
            newClaimType.Name,
            new("SuccessUpdateClaimType", _auditService.GetResourceActor().DisplayName, newClaimType.Name,
            _auditDescriptionService.BuildUpdateDifferencesDescription(foundClaimType.ToDto(), newClaimType.ToDto())));

        // The response uses the service's returned claim type, so it reflects whatever the service
        // stored.
        return Ok(editedClaimType.ToDto());
    }

    private string ValidateValueType(string valueType)
    {
        // Matching uses List.Contains with default string equality, so the value must equal one of
        // these constants exactly, including case. The list order is also the order shown in the
        // error message.
        var validValueTypes = new List<string> { Constants.ValueTypes.String, Constants.ValueTypes.Int, Constants.ValueTypes.Boolean, Constants.ValueTypes.DateTime, Constants.ValueTypes.Enum };
        if (!validValueTypes.Contains(valueType))
        {
            throw new ArgumentException($"Invalid value type '{valueType}'. Valid value types are: {string.Join(", ", validValueTypes)}");
        }
        return valueType;
    }
}

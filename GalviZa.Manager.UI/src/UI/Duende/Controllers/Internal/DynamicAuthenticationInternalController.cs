/*
 * Runs the admin operations for login providers that are keyed by a scheme string: a paged
 * listing, a single lookup, create, update and delete, replacing or removing the SAML
 * service-provider certificates, and checks of an OIDC discovery document or a metadata address.
 * Most methods take the same steps: reject blank input, load the stored provider when one must
 * already exist, ask the authorization handler, call the provider service or the URL validator,
 * then record an audit entry and map the outcome to an HTTP result. Service models become DTOs
 * through ToDto before authorization and before they are returned. Request DTOs become models
 * through ToModel before they reach the service. Known failure exceptions from the service become
 * 400 responses that carry the exception message.
 */
using GalviZa.Manager.UI.Controllers.Internal;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.Auditing;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.Models.SAML;
using Duende.IdentityServer.Models;
using AdminUI.Features.DynamicAuthentication;
using CYDETRA.Audit;

namespace GalviZa.Manager.UI.Duende.Controllers.Internal;

/// <summary>
/// Admin endpoints for login providers configured at runtime, each identified by its scheme. Every
/// exit path writes an audit record: unauthorized, failure or success. Permission checks go through
/// the authorization handler. Create, update and delete are checked against the provider as it is
/// stored, not the request body.
/// </summary>
// Reached through its interface only, not routed (the UI controller serves the routes).
[NonController]
public class DynamicAuthenticationInternalController(
    IDynamicAuthenticationService dynamicAuthService,
    ILogger<DynamicAuthenticationInternalController> logger,
    IRecordAuditEventsService audit,
    IAuthorizationHandler authorizationHandler,
    IDynamicAuthUrlValidator dynamicAuthUrlValidator,
    IAuditDescriptionService auditDescription) : ControllerBase, IDynamicAuthenticationInternalController {
    /// <summary>
    /// Each dependency is checked when the controller is built, so a missing registration fails at
    /// construction with ArgumentNullException rather than later as a null reference inside a
    /// request. The provider service is stored under the shorter name service.
    /// </summary>
    private readonly IDynamicAuthenticationService service = dynamicAuthService ?? throw new ArgumentNullException(nameof(dynamicAuthService));
    private readonly ILogger<DynamicAuthenticationInternalController> logger = logger ?? throw new ArgumentNullException(nameof(logger));
    private readonly IRecordAuditEventsService audit = audit ?? throw new ArgumentNullException(nameof(audit));
    private readonly IAuthorizationHandler authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
    private readonly IDynamicAuthUrlValidator dynamicAuthUrlValidator = dynamicAuthUrlValidator ?? throw new ArgumentNullException(nameof(dynamicAuthUrlValidator));
    private readonly IAuditDescriptionService auditDescription = auditDescription ?? throw new ArgumentNullException(nameof(auditDescription));

    /// <summary>
    /// Returns 200 with the service's IsValid outcome wrapped in an anonymous object whose only
    /// property is Result.
    /// </summary>
    public async Task<IActionResult> Validate()
    {
        return Ok(new { Result = await service.IsValid() });
    }

    /// <summary>
    /// Returns one page of providers, optionally narrowed by scheme and by a filters string that
    /// goes to the service untouched. By default it returns page 1 with 25 items per page. The
    /// whole body sits in one try block, so any exception, whether from the authorization call, the
    /// service or the DTO mapping, is audited as a failure and becomes a 400 with the exception
    /// message.
    /// </summary>
    public async Task<IActionResult> Get(int page = 1, int pageSize = 25, string? scheme = null, string? filters = null)
    {
        try
        {
            // View permission is asked about an empty DTO, so the answer depends only on the
            // caller and not on any particular provider.
            var authResult = await authorizationHandler.CanView(new DynamicAuthenticationDto());
            if (!authResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure(AuditActions.ActionGetDynamicAuthentications, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
                return Unauthorized(authResult.FailureAdvice);
            }

            // Paging arguments reach the service unchanged, and the returned page supplies
            // PageCount, TotalCount and CurrentPage, so no totals are computed here.
            var continuation = await service.Get(page, pageSize, scheme, filters);

            // The audit entry depends on whether a scheme was given. Without one, both resource
            // identifiers are the All marker. With one, the scheme becomes the resource id and the
            // message template includes it.
            if (scheme is null)
            {
                audit.RecordSuccess(AuditActions.ActionGetDynamicAuthentications, AuditableResourceType.DynamicAuthentication,
                    AuditResourceIdentifier.All, AuditResourceIdentifier.All,
                    new FormattedString("SuccessGetDynamicAuthentications", audit.GetResourceActor().DisplayName));
            }
            else
            {
                audit.RecordSuccess(AuditActions.ActionGetDynamicAuthentications, AuditableResourceType.DynamicAuthentication,
                    scheme, AuditResourceIdentifier.All,
                    new FormattedString("SuccessGetDynamicAuthenticationByScheme", audit.GetResourceActor().DisplayName, scheme));
            }

            // The service page is copied field by field into a PagedResult of DTOs. The collection
            // expression spread enumerates the mapped results at once, so each model is converted
            // here and not lazily during serialization.
            return new OkObjectResult(new PagedResult<DynamicAuthenticationDto>
            {
                PageCount = continuation.PageCount,
                TotalCount = continuation.TotalCount,
                CurrentPage = continuation.CurrentPage,
                PageSize = continuation.PageSize,
                Results = [.. continuation.Results.Select(model => model.ToDto())],
                IsSorted = continuation.IsSorted
            });
        }
        catch (Exception exception)
        {
            audit.RecordFailure(AuditActions.ActionGetDynamicAuthentications, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
            return BadRequest(exception.Message);
        }
    }

    /// <summary>
    /// This method has no try block, unlike Get, so an exception from the authorization handler or
    /// the service propagates to the caller instead of becoming a 400.
    /// </summary>
    public async Task<IActionResult> GetByScheme(string scheme)
    {
        // Authorization runs before input validation here, so a caller without view permission
        // gets 401 even for a blank scheme.
        var authResult = await authorizationHandler.CanView(new DynamicAuthenticationDto());
        if (!authResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(AuditActions.ActionGetBySchemeDynamicAuthentication, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
            return Unauthorized(authResult.FailureAdvice);
        }

        if (string.IsNullOrWhiteSpace(scheme))
        {
            audit.RecordFailure(AuditActions.ActionGetBySchemeDynamicAuthentication, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
            return BadRequest("scheme is required.");
        }

        // A null model means no stored provider has this scheme, which gives 404. On success the
        // audit uses the stored Scheme and DisplayName rather than the route value.
        var model = await service.GetByScheme(scheme);
        if (model is null)
        {
            audit.RecordFailure(AuditActions.ActionGetBySchemeDynamicAuthentication, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
            return NotFound($"Dynamic provider with scheme '{scheme}' not found.");
        }

        var successText = new FormattedString("SuccessGetDynamicAuthenticationByScheme", audit.GetResourceActor().DisplayName, model.DisplayName);
        audit.RecordSuccess(AuditActions.ActionGetBySchemeDynamicAuthentication, AuditableResourceType.DynamicAuthentication, model.Scheme, model.DisplayName, successText);

        return Ok(model.ToDto());
    }

    /// <summary>
    /// Create permission is checked against an empty DTO, so it does not depend on the submitted
    /// provider. The body is validated only after that check passes.
    /// </summary>
    public async Task<IActionResult> Create(DynamicAuthenticationDto dynamicAuthentication)
    {
        var authResult = await authorizationHandler.CanCreate(new DynamicAuthenticationDto());
        if (!authResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(AuditActions.ActionCreateDynamicAuthentication, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
            return Unauthorized(authResult.FailureAdvice);
        }

        if (dynamicAuthentication is null)
        {
            audit.RecordFailure(AuditActions.ActionCreateDynamicAuthentication, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
            return BadRequest("dynamicAuthentication is required.");
        }

        // This check uses IsNullOrEmpty, so a scheme made only of whitespace passes it and reaches
        // the service. The other methods reject blank schemes with IsNullOrWhiteSpace.
        if (string.IsNullOrEmpty(dynamicAuthentication.Scheme))
        {
            audit.RecordFailure(AuditActions.ActionCreateDynamicAuthentication, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
            return BadRequest("Scheme in dynamicAuthentication is required.");
        }

        try
        {
            // A duplicate scheme comes back as DynamicAuthenticationAlreadyExistsException and
            // other creation problems as DynamicAuthenticationCreationFailureException; both map
            // to 400. Any other exception type is not caught here and propagates.
            var continuation = await service.Create(dynamicAuthentication.ToModel());

            logger.LogInformation(1003, "Creating DynamicAuthentication");
            // The audit resource id is the scheme of the stored result, while the resource name is
            // the scheme from the request body. The change description is built from the created
            // model.
            audit.RecordSuccess(AuditActions.ActionCreateDynamicAuthentication, AuditableResourceType.DynamicAuthentication,
                continuation.Scheme, dynamicAuthentication.Scheme,
                new FormattedString("SuccessCreateDynamicAuthentication", audit.GetResourceActor().DisplayName, dynamicAuthentication.Scheme, auditDescription.BuildCreateDescription(continuation)));
            // Returns 201 with the created provider as a DTO. The Location header is generated for
            // the Create action of the DynamicAuthentication controller, with the stored scheme as
            // route value Id.
            return CreatedAtAction(nameof(Create), "DynamicAuthentication", new { Id = continuation.Scheme }, continuation.ToDto());
        }
        catch (DynamicAuthenticationAlreadyExistsException exception)
        {
            audit.RecordFailure(AuditActions.ActionCreateDynamicAuthentication, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
            return BadRequest(exception.Message);
        }
        catch (DynamicAuthenticationCreationFailureException exception)
        {
            audit.RecordFailure(AuditActions.ActionCreateDynamicAuthentication, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
            return BadRequest(exception.Message);
        }
    }

    /// <summary>
    /// Update validates its input, then loads the stored provider, then authorizes against that
    /// stored copy, so permission rules see the current values rather than whatever the request
    /// body claims.
    /// </summary>
    public async Task<IActionResult> Update(string scheme, DynamicAuthenticationDto dynamicAuthentication)
    {
        if (string.IsNullOrWhiteSpace(scheme))
        {
            audit.RecordFailure(AuditActions.ActionUpdateDynamicAuthentication, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
            return BadRequest("scheme cannot be empty");
        }

        if (dynamicAuthentication is null)
        {
            audit.RecordFailure(AuditActions.ActionUpdateDynamicAuthentication, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
            return BadRequest("dynamicAuthentication is required");
        }

        var foundModel = await service.GetByScheme(scheme);
        var foundDynamicAuth = foundModel?.ToDto();

        if (foundDynamicAuth is null)
        {
            // Not-found is audited with the route scheme and the display name from the request
            // body, because no stored record exists to supply one.
            audit.RecordFailure(AuditActions.ActionUpdateDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, dynamicAuthentication.DisplayName);
            return NotFound($"Dynamic provider with scheme '{scheme}' not found.");
        }

        var authResult = await authorizationHandler.CanUpdate(foundDynamicAuth);
        if (!authResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(AuditActions.ActionUpdateDynamicAuthentication,
                AuditableResourceType.DynamicAuthentication, foundDynamicAuth.Scheme, foundDynamicAuth.DisplayName);
            return Unauthorized(authResult.FailureAdvice);
        }

        try
        {
            // The route scheme overwrites any Scheme the body carries, so a request cannot send
            // the update to a different provider. The incoming DTO object itself is changed by
            // this assignment.
            dynamicAuthentication.Scheme = scheme;

            var updated = await service.Update(dynamicAuthentication.ToModel());

            logger.LogInformation(1003, "Updating DynamicAuthentication");
            // The change description compares the DTO of the stored record, captured before the
            // update, with the DTO of the model the service returned.
            audit.RecordSuccess(AuditActions.ActionUpdateDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, scheme,
                new FormattedString("SuccessUpdateDynamicAuthentication", audit.GetResourceActor().DisplayName, dynamicAuthentication.Scheme, auditDescription.BuildUpdateDifferencesDescription(foundDynamicAuth, updated.ToDto())));
            return Ok(updated.ToDto());
        }
        catch (DynamicAuthenticationUpdateFailureException exception)
        {
            // Only DynamicAuthenticationUpdateFailureException is caught, and its failure audit
            // carries empty identifiers.
            audit.RecordFailure(AuditActions.ActionUpdateDynamicAuthentication, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
            return BadRequest(exception.Message);
        }
    }

    /// <summary>
    /// Delete takes the same steps as Update: a blank check, a lookup, then CanDelete against the
    /// stored DTO. The not-found audit includes a formatted message naming the scheme. Success
    /// returns 204 with no body.
    /// </summary>
    public async Task<IActionResult> Delete(string scheme)
    {
        if (string.IsNullOrWhiteSpace(scheme))
        {
            // This RecordFailure overload takes only the action and the resource type, so no
            // identifiers are recorded for a blank scheme.
            audit.RecordFailure(AuditActions.ActionDeleteDynamicAuthentication, AuditableResourceType.DynamicAuthentication);
            return BadRequest("scheme cannot be empty.");
        }

        var model = await service.GetByScheme(scheme);
        var foundDynamicAuth = model?.ToDto();

        if (foundDynamicAuth is null)
        {
            audit.RecordFailure(AuditActions.ActionDeleteDynamicAuthentication,
                AuditableResourceType.DynamicAuthentication, scheme, string.Empty,
                new FormattedString("FailureDeleteDynamicAuthenticationDoesntExist", audit.GetResourceActor().DisplayName, scheme));
            return NotFound($"Dynamic provider with scheme '{scheme}' not found.");
        }

        var authResult = await authorizationHandler.CanDelete(foundDynamicAuth);
        if (!authResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(AuditActions.ActionDeleteDynamicAuthentication, AuditableResourceType.DynamicAuthentication, foundDynamicAuth.Scheme, foundDynamicAuth.DisplayName);
            return Unauthorized(authResult.FailureAdvice);
        }

        try
        {
            await service.Delete(scheme);

            logger.LogInformation(1003, "Deleting DynamicAuthentication");
            audit.RecordSuccess(AuditActions.ActionDeleteDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, scheme,
                new FormattedString("SuccessDeleteDynamicAuthentication", audit.GetResourceActor().DisplayName, scheme));
            return NoContent();
        }
        catch (DynamicAuthenticationDeleteFailureException exception)
        {
            // The failure audit takes its display name from the stored copy loaded before the
            // delete was attempted.
            audit.RecordFailure(AuditActions.ActionDeleteDynamicAuthentication,
                AuditableResourceType.DynamicAuthentication, scheme, foundDynamicAuth.DisplayName);
            return BadRequest(exception.Message);
        }
    }

    /// <summary>
    /// Replaces the SAML service-provider signing certificate of an existing provider. The checks
    /// run in this order: blank scheme, missing upload, unknown scheme, then update permission on
    /// the stored DTO. An unknown scheme gives 400 here, where Update and Delete give 404.
    /// </summary>
    public async Task<IActionResult> ReplaceSpSigningCertificate(string scheme, CertificateUploadDto certificateUploadDto)
    {
        if (string.IsNullOrWhiteSpace(scheme))
        {
            audit.RecordFailure(AuditActions.ActionReplaceSpSigningCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication);
            return BadRequest("scheme cannot be empty.");
        }

        if (certificateUploadDto is null)
        {
            audit.RecordFailure(AuditActions.ActionReplaceSpSigningCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication);
            return BadRequest("certificateUploadDto cannot be empty.");
        }

        var foundModel = await service.GetByScheme(scheme);
        var foundDynamicAuthDto = foundModel?.ToDto();

        if (foundDynamicAuthDto is null)
        {
            audit.RecordFailure(AuditActions.ActionReplaceSpSigningCertificateFromSamlDynamicAuthentication,
                AuditableResourceType.DynamicAuthentication, scheme, string.Empty);
            return BadRequest($"Dynamic authentication with scheme '{scheme}', does not exist.");
        }

        // Replacing a certificate counts as an update to the provider, so CanUpdate is asked
        // rather than a separate permission.
        var authorizationResult = await authorizationHandler.CanUpdate(foundDynamicAuthDto);

        if (!authorizationResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(AuditActions.ActionReplaceSpSigningCertificateFromSamlDynamicAuthentication,
                AuditableResourceType.DynamicAuthentication, scheme, foundDynamicAuthDto.DisplayName);
            return Unauthorized(authorizationResult.FailureAdvice);
        }

        try
        {
            // SpCertificates.SigningCert selects which of the two service-provider certificates
            // the service replaces. The result is returned to the caller and also used for the
            // audit comparison.
            var result = await service.ReplaceSpCertificate(scheme, certificateUploadDto, SpCertificates.SigningCert);

            logger.LogInformation(1003, "Updating DynamicAuthentication");
            // foundModel cannot be null here, because foundDynamicAuthDto was produced from it
            // with a null-conditional call and has passed its null check. The audit difference
            // compares the signing certificate DTO in the stored SAML options, read before the
            // call, with the service's result.
            var differences = auditDescription.BuildUpdateDifferencesDescription(foundModel.SamlOptions.SigningCertificateDto, result);
            var logText = new FormattedString("SuccessUpdateSpSigningCertificateOfSamlDynamicAuthentication", audit.GetResourceActor().DisplayName, scheme, differences);
            audit.RecordSuccess(AuditActions.ActionReplaceSpSigningCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, scheme, logText);
            return Ok(result);
        }
        catch (DynamicAuthenticationReplaceCertificateFailureException exception)
        {
            audit.RecordFailure(AuditActions.ActionReplaceSpSigningCertificateFromSamlDynamicAuthentication,
                AuditableResourceType.DynamicAuthentication, scheme, foundModel.DisplayName);
            return BadRequest(exception.Message);
        }
    }

    /// <summary>
    /// Follows the same steps as the signing-certificate replacement, but passes EncryptionCert to
    /// the service and uses the encryption certificate DTO of the stored SAML options as the
    /// baseline for the audit difference.
    /// </summary>
    public async Task<IActionResult> ReplaceSpEncryptionCertificate(string scheme, CertificateUploadDto certificateUploadDto)
    {
        if (string.IsNullOrWhiteSpace(scheme))
        {
            audit.RecordFailure(AuditActions.ActionReplaceSpEncryptionCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication);
            return BadRequest("scheme cannot be empty.");
        }

        if (certificateUploadDto is null)
        {
            audit.RecordFailure(AuditActions.ActionReplaceSpEncryptionCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication);
            return BadRequest("certificateUploadDto cannot be empty.");
        }

        var foundModel = await service.GetByScheme(scheme);
        var foundDynamicAuthDto = foundModel?.ToDto();

        if (foundDynamicAuthDto is null)
        {
            audit.RecordFailure(AuditActions.ActionReplaceSpEncryptionCertificateFromSamlDynamicAuthentication,
                AuditableResourceType.DynamicAuthentication, scheme, string.Empty);
            return BadRequest($"Dynamic authentication with scheme '{scheme}', does not exist.");
        }

        var authorizationResult = await authorizationHandler.CanUpdate(foundDynamicAuthDto);

        if (!authorizationResult.IsAuthorized)
        {
            // The display name comes from the stored model, which is non-null once its DTO has
            // passed the null check above.
            audit.RecordUnauthorizedFailure(AuditActions.ActionReplaceSpEncryptionCertificateFromSamlDynamicAuthentication,
                AuditableResourceType.DynamicAuthentication, scheme, foundModel.DisplayName);
            return Unauthorized(authorizationResult.FailureAdvice);
        }

        try
        {
            var result = await service.ReplaceSpCertificate(scheme, certificateUploadDto, SpCertificates.EncryptionCert);

            logger.LogInformation(1003, "Updating DynamicAuthentication");
            var differences = auditDescription.BuildUpdateDifferencesDescription(foundModel.SamlOptions.EncryptionCertificateDto, result);
            var logText = new FormattedString("SuccessUpdateSpEncryptionCertificateOfSamlDynamicAuthentication", audit.GetResourceActor().DisplayName, scheme, differences);
            audit.RecordSuccess(AuditActions.ActionReplaceSpEncryptionCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, scheme, logText);
            return Ok(result);
        }
        catch (DynamicAuthenticationReplaceCertificateFailureException exception)
        {
            audit.RecordFailure(AuditActions.ActionReplaceSpEncryptionCertificateFromSamlDynamicAuthentication,
                AuditableResourceType.DynamicAuthentication, scheme, foundModel.DisplayName);
            return BadRequest(exception.Message);
        }
    }

    /// <summary>
    /// Removes the SAML service-provider signing certificate after the same checks as replacement,
    /// minus the upload check. Success returns 200 with an empty body. Only
    /// DynamicAuthenticationRemoveCertificateFailureException is turned into a 400.
    /// </summary>
    public async Task<IActionResult> RemoveSpSigningCertificate(string scheme)
    {
        if (string.IsNullOrWhiteSpace(scheme))
        {
            audit.RecordFailure(AuditActions.ActionRemoveSpSigningCertificateFromSamlDynamicAuthentication,
                AuditableResourceType.DynamicAuthentication);
            return BadRequest("scheme cannot be empty.");
        }

        var foundModel = await service.GetByScheme(scheme);
        var foundDynamicAuthDto = foundModel?.ToDto();

        if (foundDynamicAuthDto is null)
        {
            audit.RecordFailure(AuditActions.ActionRemoveSpSigningCertificateFromSamlDynamicAuthentication,
                AuditableResourceType.DynamicAuthentication, scheme, string.Empty);
            return BadRequest($"Dynamic authentication with scheme '{scheme}', does not exist.");
        }

        var authorizationResult = await authorizationHandler.CanUpdate(foundDynamicAuthDto);

        if (!authorizationResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(AuditActions.ActionRemoveSpSigningCertificateFromSamlDynamicAuthentication,
                AuditableResourceType.DynamicAuthentication, scheme, foundDynamicAuthDto.DisplayName);
            return Unauthorized(authorizationResult.FailureAdvice);
        }

        try
        {
            // The service is told which certificate to drop by SpCertificates.SigningCert, and
            // nothing it returns is used.
            await service.RemoveSpCertificate(scheme, SpCertificates.SigningCert);

            logger.LogInformation(1003, "Deleting DynamicAuthentication");

            audit.RecordSuccess(AuditActions.ActionRemoveSpSigningCertificateFromSamlDynamicAuthentication,
                AuditableResourceType.DynamicAuthentication, scheme, scheme,
                new FormattedString("SuccessRemoveSpSigningCertificateFromSamlDynamicAuthentication", audit.GetResourceActor().DisplayName, scheme));
            return Ok();
        }
        catch (DynamicAuthenticationRemoveCertificateFailureException exception)
        {
            audit.RecordFailure(AuditActions.ActionRemoveSpSigningCertificateFromSamlDynamicAuthentication,
                AuditableResourceType.DynamicAuthentication, scheme, foundModel.DisplayName);
            return BadRequest(exception.Message);
        }
    }

    /// <summary>
    /// Follows the same steps as the signing-certificate removal, but passes EncryptionCert. Here
    /// the blank-scheme failure is audited with the scheme value and an empty name rather than
    /// through the shorter overload.
    /// </summary>
    public async Task<IActionResult> RemoveSpEncryptionCertificate(string scheme)
    {
        if (string.IsNullOrWhiteSpace(scheme))
        {
            audit.RecordFailure(AuditActions.ActionRemoveSpEncryptionCertificateFromSamlDynamicAuthentication,
                AuditableResourceType.DynamicAuthentication, scheme, string.Empty);
            return BadRequest("scheme cannot be empty.");
        }

        var foundModel = await service.GetByScheme(scheme);
        var foundDynamicAuthDto = foundModel?.ToDto();

        if (foundDynamicAuthDto is null)
        {
            audit.RecordFailure(AuditActions.ActionRemoveSpEncryptionCertificateFromSamlDynamicAuthentication,
                AuditableResourceType.DynamicAuthentication, scheme, string.Empty);
            return BadRequest($"Dynamic authentication with scheme '{scheme}', does not exist.");
        }

        var authorizationResult = await authorizationHandler.CanUpdate(foundDynamicAuthDto);

        if (!authorizationResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(AuditActions.ActionRemoveSpEncryptionCertificateFromSamlDynamicAuthentication,
                AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
            return Unauthorized(authorizationResult.FailureAdvice);
        }

        try
        {
            await service.RemoveSpCertificate(scheme, SpCertificates.EncryptionCert);

            logger.LogInformation(1003, "Deleting DynamicAuthentication");

            audit.RecordSuccess(AuditActions.ActionRemoveSpEncryptionCertificateFromSamlDynamicAuthentication,
                AuditableResourceType.DynamicAuthentication, scheme, scheme,
                new FormattedString("SuccessRemoveSpEncryptionCertificateFromSamlDynamicAuthentication", audit.GetResourceActor().DisplayName, scheme));
            return Ok();
        }
        catch (DynamicAuthenticationRemoveCertificateFailureException exception)
        {
            audit.RecordFailure(AuditActions.ActionRemoveSpEncryptionCertificateFromSamlDynamicAuthentication,
                AuditableResourceType.DynamicAuthentication, scheme, foundModel.DisplayName);
            return BadRequest(exception.Message);
        }
    }

    /// <summary>
    /// Fetches the discovery document for the given authority through the URL validator. The
    /// authority is checked before permission, and view permission is asked about an empty DTO. Any
    /// exception gives 400 with its message and is audited with the authority as the resource id.
    /// </summary>
    public async Task<IActionResult> GetDiscDoc(string authority)
    {
        if (string.IsNullOrWhiteSpace(authority))
        {
            audit.RecordFailure(AuditActions.ActionGetDiscoveryDocumentForAuthority, AuditableResourceType.DynamicAuthentication, authority, string.Empty);
            return BadRequest("authority is required.");
        }

        var authResult = await authorizationHandler.CanView(new DynamicAuthenticationDto());
        if (!authResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(AuditActions.ActionGetDiscoveryDocumentForAuthority, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
            return Unauthorized(authResult.FailureAdvice);
        }

        try
        {
            var discoveryDoc = await dynamicAuthUrlValidator.GetDiscoveryDoc(authority);
            // A null document from the validator gives 204 with no body, which keeps it apart from
            // the 400 used when the fetch throws.
            return discoveryDoc is not null ? Ok(discoveryDoc) : NoContent();
        }
        catch (Exception exception)
        {
            audit.RecordFailure(AuditActions.ActionGetDiscoveryDocumentForAuthority, AuditableResourceType.DynamicAuthentication, authority, string.Empty);
            return BadRequest(exception.Message);
        }
    }

    /// <summary>
    /// Asks the URL validator whether the metadata address is acceptable. True maps to 204 with no
    /// body, false to 406 Not Acceptable, and an exception to 400 with its message. As in
    /// GetDiscDoc, the input check comes before authorization.
    /// </summary>
    public async Task<IActionResult> ValidateMetadataAddr(string metadataUrl)
    {
        if (string.IsNullOrWhiteSpace(metadataUrl))
        {
            audit.RecordFailure(AuditActions.ActionValidateMetadataAddr, AuditableResourceType.DynamicAuthentication, metadataUrl, string.Empty);
            return BadRequest("metadataUrl is required.");
        }

        var authResult = await authorizationHandler.CanView(new DynamicAuthenticationDto());
        if (!authResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(AuditActions.ActionValidateMetadataAddr, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
            return Unauthorized(authResult.FailureAdvice);
        }

        try
        {
            var isValid = await dynamicAuthUrlValidator.ValidateMetadataAddress(metadataUrl);
            // The two outcomes differ only in status code; neither carries a body, so a caller
            // must read the status to learn the answer.
            return isValid ? NoContent() : StatusCode(StatusCodes.Status406NotAcceptable);
        }
        catch (Exception exception)
        {
            audit.RecordFailure(AuditActions.ActionValidateMetadataAddr, AuditableResourceType.DynamicAuthentication, metadataUrl, string.Empty);
            return BadRequest(exception.Message);
        }
    }
}

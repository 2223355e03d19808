/*
 * Serves HTTP endpoints that list, read, create, update and delete dynamic authentication schemes.
 * It also replaces or removes a scheme's SAML service-provider signing and encryption
 * certificates, and probes an identity provider's discovery document or a SAML metadata address.
 * Most actions run in the same order: check the input, look up the named scheme when one exists,
 * ask IAuthorizationHandler, call IDynamicAuthenticationService, then write an audit entry through
 * IRecordAuditEventsService. Service models cross the HTTP boundary only through ToDto and
 * ToModel. The class is marked NonController, so MVC's controller discovery does not register it
 * on its own.
 */
using Duende.IdentityServer.Models;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.Auditing;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.BusinessLogic.Models;
using GalviZa.Manager.Models.SAML;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace AdminUI.Features.DynamicAuthentication;

/// <summary>
/// API Controller for managing DynamicAuthentication Authentication Schemes.
/// </summary>
[Route("[controller]")]
[DynamicAuthEnabled]
// Another generation: its routes are served by GalviZa.Manager.UI.Controllers.DynamicAuthenticationController through DynamicAuthenticationInternalController.
[NonController]
public class DynamicAuthenticationController : Controller
{
    /// <summary>
    /// Business service that stores and fetches schemes and performs the certificate operations;
    /// every data-changing action goes through it.
    /// </summary>
    private readonly IDynamicAuthenticationService service;
    private readonly ILogger<DynamicAuthenticationController> logger;
    /// <summary>
    /// Audit sink for every success, failure and unauthorized outcome; it also supplies the acting
    /// user's display name through GetResourceActor.
    /// </summary>
    private readonly IRecordAuditEventsService audit;
    /// <summary>
    /// Permission checks per operation; each returns a result carrying IsAuthorized and a
    /// FailureAdvice text that is sent back on refusal.
    /// </summary>
    private readonly IAuthorizationHandler authorizationHandler;
    /// <summary>
    /// Used only by the two probe endpoints, GetDiscDoc and ValidateMetadataAddr, which reach out
    /// to external addresses.
    /// </summary>
    private readonly IDynamicAuthUrlValidator dynamicAuthUrlValidator;
    /// <summary>
    /// Builds the human-readable parts of audit descriptions, either the full state of a created
    /// scheme or the differences between a before and an after object.
    /// </summary>
    private readonly IAuditDescriptionService auditDescription;
    
    public DynamicAuthenticationController(
        IDynamicAuthenticationService dynamicAuthService,
        ILogger<DynamicAuthenticationController> logger,
        IRecordAuditEventsService audit,
        IAuthorizationHandler authorizationHandler,
        IDynamicAuthUrlValidator dynamicAuthUrlValidator,
        IAuditDescriptionService auditDescription)
    {
        // Each dependency is null-checked here, so a misconfigured container fails when the
        // controller is built rather than on first use inside an action.
        service = dynamicAuthService ?? throw new ArgumentNullException(nameof(dynamicAuthService));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
        this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
        this.dynamicAuthUrlValidator = dynamicAuthUrlValidator ?? throw new ArgumentNullException(nameof(dynamicAuthUrlValidator));
        this.auditDescription = auditDescription ?? throw new ArgumentNullException(nameof(auditDescription));
    }

    /// <summary>
    /// Indicates if dynamic authentication is enabled or not.
    /// </summary>
    /// <returns></returns>
    [HttpGet("validate")]
    [ProducesResponseType(typeof(DynamicAuthenticationDto), 200)]
    [Produces("application/json")]
    public async Task<IActionResult> Validate()
    {
        // Runs with no authorization check and no audit entry, unlike the other actions; it only
        // asks the service whether the feature is usable.
        var isValid = await service.IsValid();
        
        // Answers with an anonymous JSON object holding a single isValid flag, not a
        // DynamicAuthenticationDto.
        return Ok(new { isValid = isValid });
    }
    
    /// <summary>
    /// Get a paged result of all authentication schemes.
    /// </summary>
    /// <param name="page"></param>
    /// <param name="pageSize"></param>
    /// <param name="scheme">Optional authentication scheme identifier.</param>
    /// <param name="filters">Optional (required for the trim reflection)</param>
    /// <returns></returns>
    [HttpGet]
    [ProducesResponseType(typeof(PagedResult<DynamicAuthenticationDto>), 200)]
    [Produces("application/json")]
    public async Task<IActionResult> Get(
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 25,
        [FromQuery] string scheme = null, // Can be null
        [FromQuery] string filters = null)
    {
        // The try wraps the whole action, including authorization and auditing, so any exception
        // becomes a failure audit plus a 400 carrying the exception message.
        try
        {
            // A blank DTO is passed because a listing concerns no single stored scheme; the check
            // can only judge general view rights.
            var authz = await this.authorizationHandler.CanView(new DynamicAuthenticationDto());
            if (!authz.IsAuthorized)
            {
                // Empty strings are recorded as resource id and name because no scheme has been
                // resolved at this point.
                this.audit.RecordUnauthorizedFailure(AuditActions.ActionGetDynamicAuthentications, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
                return Unauthorized(authz.FailureAdvice);
            }
            
            // Paging, the optional scheme and the raw filters string go straight to the service;
            // no range check is made here, so a page of 0 or a negative pageSize is left to the
            // service.
            PagedResult<DynamicAuthenticationModel> foundDynamicAuthPaged = await service.Get(
                page,
                pageSize,
                    scheme,
                    filters);
            
            // The audit entry differs by request: with no scheme the resource is recorded as All,
            // and with one it is recorded under that scheme. For example, scheme "oidc" gives
            // resource id "oidc" and the by-scheme description naming "oidc".
            if (scheme == null)
            {
                this.audit.RecordSuccess(
                    AuditActions.ActionGetDynamicAuthentications,
                    AuditableResourceType.DynamicAuthentication,
                    AuditResourceIdentifier.All,
                    AuditResourceIdentifier.All,
                    new CYDETRA.Audit.FormattedString(AuditDescriptions.SuccessGetDynamicAuthentications, this.audit.GetResourceActor().DisplayName));
            }
            else
            {
                this.audit.RecordSuccess(
                    AuditActions.ActionGetDynamicAuthentications,
                    AuditableResourceType.DynamicAuthentication,
                    scheme,
                    AuditResourceIdentifier.All,
                    new CYDETRA.Audit.FormattedString(AuditDescriptions.SuccessGetDynamicAuthenticationByScheme, this.audit.GetResourceActor().DisplayName, scheme));
            }
            
            // Paging metadata is copied across unchanged, and each result model is converted to
            // its DTO so that service models never leave the controller.
            return new OkObjectResult(new PagedResult<DynamicAuthenticationDto>
            {
                PageCount = foundDynamicAuthPaged.PageCount,
                TotalCount = foundDynamicAuthPaged.TotalCount,
                CurrentPage = foundDynamicAuthPaged.CurrentPage,
                PageSize = foundDynamicAuthPaged.PageSize,
                Results = foundDynamicAuthPaged.Results.Select(model => model.ToDto()).ToList(),
                IsSorted = foundDynamicAuthPaged.IsSorted
            });
        }
        catch (Exception e)
        {
            // No resource id is passed, so the failure entry does not say which scheme or page was
            // asked for.
            this.audit.RecordFailure(AuditActions.ActionGetDynamicAuthentications, AuditableResourceType.DynamicAuthentication);
            return BadRequest(e.Message);
        }
    }

    /// <summary>
    /// Gets a Dynamic Authentication
    /// </summary>
    /// <param name="scheme">The Identifier of the scheme to get.</param>
    /// <returns>An <see cref="DynamicAuthenticationDto"/>.</returns>
    [HttpGet("{scheme}")]
    [ProducesResponseType(typeof(DynamicAuthenticationDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public async Task<IActionResult> GetByScheme([FromRoute] string scheme)
    {
        // Authorization comes before the scheme check, so an unauthorized caller is refused even
        // when the scheme is missing.
        var authz = await this.authorizationHandler.CanView(new DynamicAuthenticationDto());
        if (!authz.IsAuthorized)
        {
            this.audit.RecordUnauthorizedFailure(AuditActions.ActionGetBySchemeDynamicAuthentication, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
            return Unauthorized(authz.FailureAdvice);
        }
        
        // Null, empty and whitespace-only route values are rejected with 400 before any lookup.
        if (string.IsNullOrWhiteSpace(scheme))
        {
            this.audit.RecordFailure(AuditActions.ActionGetBySchemeDynamicAuthentication, AuditableResourceType.DynamicAuthentication);
            return BadRequest("scheme is required.");
        }

        // A null result means no such scheme and leads to a 404 below; the service is expected to
        // return null rather than throw for an unknown scheme.
        var foundDynamicAuth = await service.GetByScheme(scheme);
        
        if (foundDynamicAuth == null)
        {
            this.audit.RecordFailure(AuditActions.ActionGetBySchemeDynamicAuthentication, AuditableResourceType.DynamicAuthentication);
            return NotFound($"Dynamic provider with scheme '{scheme}' not found.");
        }

        // The success description names the stored display name, not the scheme string from the
        // route.
        var auditDescriptingText = new CYDETRA.Audit.FormattedString(AuditDescriptions.SuccessGetDynamicAuthenticationByScheme, this.audit.GetResourceActor().DisplayName, foundDynamicAuth.DisplayName);
        audit.RecordSuccess(AuditActions.ActionGetBySchemeDynamicAuthentication, AuditableResourceType.DynamicAuthentication, foundDynamicAuth.Scheme, foundDynamicAuth.DisplayName, auditDescriptingText);
        
        return Ok(foundDynamicAuth.ToDto());
    }
    
    /// <summary>
    /// Create a Dynamic Authentication
    /// </summary>
    /// <param name="dynamicAuthentication">new Dynamic Authentication e.g OpenID/OAuth details to save.</param>
    /// <returns></returns>
    [HttpPost]
    [ProducesResponseType(201)]
    [ProducesResponseType(400)]
    [Produces("application/json")]
    public async Task<IActionResult> Create([FromBody] DynamicAuthenticationDto dynamicAuthentication)
    {
        // As in Get, the check runs against a blank DTO, because the new scheme does not yet exist
        // to be judged.
        var authz = await this.authorizationHandler.CanCreate(new DynamicAuthenticationDto());
        if (!authz.IsAuthorized)
        {
            this.audit.RecordUnauthorizedFailure(AuditActions.ActionCreateDynamicAuthentication, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
            return Unauthorized(authz.FailureAdvice);
        }
        
        // A body that failed to bind, or was absent, arrives as null and is refused before any
        // service call.
        if (dynamicAuthentication == null)
        {
            this.audit.RecordFailure(AuditActions.ActionCreateDynamicAuthentication, AuditableResourceType.DynamicAuthentication);
            return BadRequest("dynamicAuthentication is required.");
        }

        // IsNullOrEmpty is used here, so a whitespace-only scheme passes this check and is left to
        // the service, whereas the route-based actions use IsNullOrWhiteSpace.
        if (string.IsNullOrEmpty(dynamicAuthentication.Scheme))
        {
            this.audit.RecordFailure(AuditActions.ActionCreateDynamicAuthentication, AuditableResourceType.DynamicAuthentication);
            return BadRequest("Scheme in dynamicAuthentication is required.");
        }

        // Only the two exception types caught below are turned into 400 responses; any other
        // exception from the service or the audit calls propagates out of the action.
        try
        {
            // The returned model is what the service actually stored, and it, not the request
            // body, feeds the audit description and the response.
            var created = await service.Create(dynamicAuthentication.ToModel());

            logger.LogInformation(Events.WebEventIdTypes.CreatingDynamicAuthentication, "Creating DynamicAuthentication");

            // The format arguments are the actor's display name, the requested scheme, and a
            // description built from the created object.
            var auditDescriptingText = new CYDETRA.Audit.FormattedString(AuditDescriptions.SuccessCreateDynamicAuthentication,
                                                                     this.audit.GetResourceActor().DisplayName,
                                                                     dynamicAuthentication.Scheme,
                                                                     this.auditDescription.BuildCreateDescription(created));
            
            // The created record's scheme is the resource id, while the requested scheme is
            // recorded as the resource name.
            this.audit.RecordSuccess(AuditActions.ActionCreateDynamicAuthentication, AuditableResourceType.DynamicAuthentication, created.Scheme, dynamicAuthentication.Scheme, auditDescriptingText);

            // Answers 201 with a location built from the Create action and route value scheme, and
            // the stored record as the body.
            return CreatedAtAction("Create", "DynamicAuthentication", new { scheme = created.Scheme }, created.ToDto());
        }
        catch (DynamicAuthenticationAlreadyExistsException ex)
        {
            // A duplicate scheme surfaces as this exception and gives 400, not 409.
            this.audit.RecordFailure(AuditActions.ActionCreateDynamicAuthentication, AuditableResourceType.DynamicAuthentication);
            return BadRequest(ex.Message);
        }
        catch (DynamicAuthenticationCreationFailureException ex)
        {
            this.audit.RecordFailure(AuditActions.ActionCreateDynamicAuthentication, AuditableResourceType.DynamicAuthentication);
            return BadRequest(ex.Message);
        }
    }

    /// <summary>
    /// Update a Dynamic Authentication
    /// </summary>
    /// <param name="scheme">The authentication scheme to update e.g. OpenID</param>
    /// <param name="dynamicAuthentication">The updated Dynamic  e.g. scheme, OpenID</param>
    /// <returns></returns>
    [HttpPut("{scheme}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [Produces("application/json")]
    public async Task<IActionResult> Update([FromRoute] string scheme, [FromBody] DynamicAuthenticationDto dynamicAuthentication)
    {
        // Update checks the input before authorizing, because the permission check needs the
        // stored record, and that needs a valid scheme to look up.
        if (string.IsNullOrWhiteSpace(scheme))
        {
            this.audit.RecordFailure(AuditActions.ActionUpdateDynamicAuthentication, AuditableResourceType.DynamicAuthentication);
            return BadRequest("scheme cannot be empty");
        }

        if (dynamicAuthentication == null)
        {
            this.audit.RecordFailure(AuditActions.ActionUpdateDynamicAuthentication, AuditableResourceType.DynamicAuthentication);
            return BadRequest("dynamicAuthentication is required");
        }

        // The stored record is fetched before the update; its DTO is both the object passed to
        // CanUpdate and the before-image for the audit diff.
        var foundDynamicAuth = await service.GetByScheme(scheme);
        var foundDynamicAuthDto = foundDynamicAuth?.ToDto();

        // When the scheme is unknown, the failure is recorded with the display name taken from the
        // request body, since no stored name exists.
        if (foundDynamicAuthDto is null)
        {
            this.audit.RecordFailure(AuditActions.ActionUpdateDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, dynamicAuthentication.DisplayName);
            return NotFound($"Dynamic provider with scheme '{scheme}' not found.");
        }

        // Unlike Create, the check runs against the stored record, so rules that depend on the
        // existing scheme's values can apply.
        var authz = await this.authorizationHandler.CanUpdate(foundDynamicAuthDto);
        if (!authz.IsAuthorized)
        {
            this.audit.RecordUnauthorizedFailure(AuditActions.ActionUpdateDynamicAuthentication, AuditableResourceType.DynamicAuthentication, foundDynamicAuthDto.Scheme, foundDynamicAuthDto.DisplayName);
            return Unauthorized(authz.FailureAdvice);
        }
        
        try
        {
            // The route value overwrites any scheme in the body, so a body naming another scheme
            // cannot retarget the update. For example, PUT /…/a with a body scheme of "b" updates
            // "a".
            dynamicAuthentication.Scheme = scheme;
            // The whole body replaces the record through the service; the response and the audit
            // use the returned model, not the body.
            var updated = await service.Update(dynamicAuthentication.ToModel());
            
            logger.LogInformation(Events.WebEventIdTypes.CreatingDynamicAuthentication, "Updating DynamicAuthentication");

            // The description diffs the stored DTO from before the call against the DTO of the
            // updated result, so only changed values appear in the audit.
            var auditDescriptingText = new CYDETRA.Audit.FormattedString(
                AuditDescriptions.SuccessUpdateDynamicAuthentication,
                this.audit.GetResourceActor().DisplayName,
                dynamicAuthentication.Scheme,
                this.auditDescription.BuildUpdateDifferencesDescription(foundDynamicAuthDto, updated.ToDto()));
            
            // The route scheme is recorded as both resource id and name, unlike the failure paths,
            // which use the display name.
            this.audit.RecordSuccess(AuditActions.ActionUpdateDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, scheme, auditDescriptingText);

            return Ok(updated.ToDto());
        }
        catch (DynamicAuthenticationUpdateFailureException ex)
        {
            // Only update failures signalled by this exception give 400; other exceptions
            // propagate.
            this.audit.RecordFailure(AuditActions.ActionUpdateDynamicAuthentication, AuditableResourceType.DynamicAuthentication);
            return BadRequest(ex.Message);
        }
    }

    /// <summary>
    /// Deletes a Dynamic Authentication
    /// </summary>
    /// <param name="scheme">Specifies the scheme to delete.</param>
    /// <returns></returns>
    [HttpDelete("{scheme}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [Produces("application/json")]
    public async Task<IActionResult> Delete([FromRoute] string scheme)
    {
        // Delete follows the same order as Update: check the input, look up the record, then
        // authorize against it.
        if (string.IsNullOrWhiteSpace(scheme))
        {
            this.audit.RecordFailure(AuditActions.ActionDeleteDynamicAuthentication, AuditableResourceType.DynamicAuthentication);
            return BadRequest("scheme cannot be empty.");
        }

        // The lookup both proves the scheme exists and supplies the record that CanDelete judges.
        var foundDynamicAuth = await service.GetByScheme(scheme);
        var foundDynamicAuthDto = foundDynamicAuth?.ToDto();

        if (foundDynamicAuthDto is null)
        {
            // Only the not-found path gets its own failure description naming the missing scheme,
            // so the audit shows what deletion was attempted.
            var auditTextDeletingNotFound = new CYDETRA.Audit.FormattedString(AuditDescriptions.FailureDeleteDynamicAuthenticationDoesntExist, this.audit.GetResourceActor().DisplayName, scheme);
            this.audit.RecordFailure(AuditActions.ActionDeleteDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, "", auditTextDeletingNotFound);
            return NotFound($"Dynamic provider with scheme '{scheme}' not found.");
        }

        // Authorization is checked only after a record is found, so an unknown scheme gives 404
        // even to a caller without delete rights.
        var authz = await this.authorizationHandler.CanDelete(foundDynamicAuthDto);
        if (!authz.IsAuthorized)
        {
            this.audit.RecordUnauthorizedFailure(AuditActions.ActionDeleteDynamicAuthentication, AuditableResourceType.DynamicAuthentication, foundDynamicAuthDto.Scheme, foundDynamicAuthDto.DisplayName);
            return Unauthorized(authz.FailureAdvice);
        }
        
        try
        {
            // The delete call returns nothing; success is assumed unless the exception below is
            // thrown.
            await service.Delete(scheme);
            
            logger.LogInformation(Events.WebEventIdTypes.CreatingDynamicAuthentication, "Deleting DynamicAuthentication");

            var auditTextDeleting = new CYDETRA.Audit.FormattedString(AuditDescriptions.SuccessDeleteDynamicAuthentication,
                                                                  this.audit.GetResourceActor().DisplayName,
                                                                  scheme);
            
            // Success gives 204 with no body.
            this.audit.RecordSuccess(AuditActions.ActionDeleteDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, scheme, auditTextDeleting);
            return NoContent();
        }
        catch (DynamicAuthenticationDeleteFailureException ex)
        {
            // The display name comes from the record fetched before deletion, so it is still
            // available after a failed delete.
            this.audit.RecordFailure(AuditActions.ActionDeleteDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, foundDynamicAuthDto.DisplayName);
            return BadRequest(ex.Message);
        }
    }

    /// <summary>
    /// Replace the SP signing certificate of an authentication scheme of SAML protocol.
    /// </summary>
    /// <param name="scheme">Dynamic authentication scheme</param>
    /// <param name="certificateUploadDto">Dynamic authentication certificate info object.</param>
    /// <returns></returns>
    [HttpPut("{scheme}/saml/sp/signing-certificate")]
    [ProducesResponseType(typeof(CertificateDescriptionDTO), 200)]
    [ProducesResponseType(400)]
    [Produces("application/json")]
    public async Task<IActionResult> ReplaceSpSigningCertificate(
        [FromRoute] string scheme,
        [FromBody] CertificateUploadDto certificateUploadDto)
    {
        // Here a missing scheme and a missing upload body each give 400 with a failure entry that
        // carries no resource id.
        if (string.IsNullOrWhiteSpace(scheme))
        {
            this.audit.RecordFailure(AuditActions.ActionReplaceSpSigningCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication);
            return BadRequest("scheme cannot be empty.");
        }

        if (certificateUploadDto == null)
        {
            this.audit.RecordFailure(AuditActions.ActionReplaceSpSigningCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication);
            return BadRequest("certificateUploadDto cannot be empty.");
        }

        // The stored model is kept alongside its DTO: the DTO drives authorization, and the
        // model's SAML options give the current certificate for the audit diff.
        var foundDynamicAuth = await service.GetByScheme(scheme);
        var foundDynamicAuthDto = foundDynamicAuth?.ToDto();

        // Unlike Update and Delete, an unknown scheme gives 400 here rather than 404.
        if (foundDynamicAuthDto is null)
        {
            this.audit.RecordFailure(AuditActions.ActionReplaceSpSigningCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, string.Empty);
            return BadRequest($"Dynamic authentication with scheme '{scheme}', does not exist.");
        }

        // Replacing a certificate is treated as an update of the scheme, so CanUpdate governs it.
        var authz = await this.authorizationHandler.CanUpdate(foundDynamicAuthDto);
        if (!authz.IsAuthorized)
        {
            this.audit.RecordUnauthorizedFailure(AuditActions.ActionReplaceSpSigningCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, foundDynamicAuthDto.DisplayName);
            return Unauthorized(authz.FailureAdvice);
        }
        
        try
        {
            // The SpCertificates value selects which service-provider certificate slot the upload
            // replaces; this action always passes the signing slot.
            var replacedCertDto = await service
                .ReplaceSpCertificate(scheme,
                                      certificateUploadDto,
                                      SpCertificates.SigningCert);
            
            logger.LogInformation(Events.WebEventIdTypes.CreatingDynamicAuthentication, "Updating DynamicAuthentication");

            // The diff compares the signing certificate description held before the call with the
            // one returned by the service, so the audit records what changed in that slot.
            var auditDescriptionText = this.auditDescription.BuildUpdateDifferencesDescription(
                foundDynamicAuth.SamlOptions.SigningCertificateDto, replacedCertDto);
            var auditDescriptingText = new CYDETRA.Audit.FormattedString(AuditDescriptions.SuccessUpdateSpSigningCertificateOfSamlDynamicAuthentication, this.audit.GetResourceActor().DisplayName, scheme, auditDescriptionText);
            
            this.audit.RecordSuccess(AuditActions.ActionReplaceSpSigningCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, scheme, auditDescriptingText);
            
            // The response body is the description of the new certificate, not the whole scheme.
            return Ok(replacedCertDto);
        }
        catch (DynamicAuthenticationReplaceCertificateFailureException ex)
        {
            // Other exception types are not caught and propagate out of the action.
            this.audit.RecordFailure(AuditActions.ActionReplaceSpSigningCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, foundDynamicAuthDto.DisplayName);
            return BadRequest(ex.Message);
        }
    }
    
    /// <summary>
    /// Replace the SP encryption certificate of an authentication scheme of SAML protocol.
    /// </summary>
    /// <param name="scheme">Dynamic authentication scheme</param>
    /// <param name="certificateUploadDto">Dynamic authentication certificate info object.</param>
    /// <returns></returns>
    [HttpPut("{scheme}/saml/sp/encryption-certificate")]
    [ProducesResponseType(typeof(CertificateDescriptionDTO), 200)]
    [ProducesResponseType(400)]
    [Produces("application/json")]
    public async Task<IActionResult> ReplaceSpEncryptionCertificate(
        [FromRoute] string scheme,
        [FromBody] CertificateUploadDto certificateUploadDto)
    {
        // Mirrors ReplaceSpSigningCertificate step for step; only the certificate slot, the audit
        // action and the description keys differ.
        if (string.IsNullOrWhiteSpace(scheme))
        {
            this.audit.RecordFailure(AuditActions.ActionReplaceSpEncryptionCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication);
            return BadRequest("scheme cannot be empty.");
        }

        if (certificateUploadDto == null)
        {
            this.audit.RecordFailure(AuditActions.ActionReplaceSpEncryptionCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication);
            return BadRequest("certificateUploadDto cannot be empty.");
        }

        // The stored model supplies the encryption certificate that was present before the
        // replacement.
        var foundDynamicAuth = await service.GetByScheme(scheme);
        var foundDynamicAuthDto = foundDynamicAuth?.ToDto();

        // An unknown scheme gives 400, matching the signing-certificate variant.
        if (foundDynamicAuthDto is null)
        {
            this.audit.RecordFailure(AuditActions.ActionReplaceSpEncryptionCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, string.Empty);
            return BadRequest($"Dynamic authentication with scheme '{scheme}', does not exist.");
        }

        var authz = await this.authorizationHandler.CanUpdate(foundDynamicAuthDto);
        if (!authz.IsAuthorized)
        {
            this.audit.RecordUnauthorizedFailure(AuditActions.ActionReplaceSpEncryptionCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, foundDynamicAuthDto.DisplayName);
            return Unauthorized(authz.FailureAdvice);
        }
        
        try
        {
            // The encryption slot is selected here, so the signing certificate is left untouched
            // by this call.
            var replacedCertDto = await service
                .ReplaceSpCertificate(scheme,
                                      certificateUploadDto,
                                      SpCertificates.EncryptionCert);
            
            logger.LogInformation(Events.WebEventIdTypes.CreatingDynamicAuthentication, "Updating DynamicAuthentication");

            // The before-image is the stored EncryptionCertificateDto, compared against the
            // description returned by the service.
            var auditDescription = this.auditDescription.BuildUpdateDifferencesDescription(
                foundDynamicAuth.SamlOptions.EncryptionCertificateDto, replacedCertDto);
            
            var auditDescriptionText = new CYDETRA.Audit.FormattedString(AuditDescriptions.SuccessUpdateSpEncryptionCertificateOfSamlDynamicAuthentication, this.audit.GetResourceActor().DisplayName, scheme, auditDescription);
            
            this.audit.RecordSuccess(AuditActions.ActionReplaceSpEncryptionCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, scheme, auditDescriptionText);
            
            return Ok(replacedCertDto);
        }
        catch (DynamicAuthenticationReplaceCertificateFailureException ex)
        {
            this.audit.RecordFailure(AuditActions.ActionReplaceSpEncryptionCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, foundDynamicAuthDto.DisplayName);
            return BadRequest(ex.Message);
        }
    }
    
        /// <summary>
    /// Removes the Saml SP Signing certificate of the DynamicAuthentication Authentication Scheme.
    /// </summary>
    /// <param name="scheme">The authentication scheme model to use to remove the certificate.</param>
    /// <returns></returns>
    [HttpDelete("{scheme}/saml/sp/signing-certificate")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [Produces("application/json")]
    public async Task<IActionResult> RemoveSpSigningCertificate([FromRoute] string scheme)
    {
        // Removal of a certificate follows the replace flow without a body: check the scheme, look
        // it up, authorize with CanUpdate, then call the service.
        if (string.IsNullOrWhiteSpace(scheme))
        {
            this.audit.RecordFailure(AuditActions.ActionRemoveSpSigningCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication);
            return BadRequest("scheme cannot be empty.");
        }

        // The lookup is needed for authorization and for the display name used in the failure
        // audits.
        var foundDynamicAuth = await service.GetByScheme(scheme);
        var foundDynamicAuthDto = foundDynamicAuth?.ToDto();

        if (foundDynamicAuthDto is null)
        {
            this.audit.RecordFailure(AuditActions.ActionRemoveSpSigningCertificateFromSamlDynamicAuthentication, 
                                     AuditableResourceType.DynamicAuthentication, scheme, string.Empty);
            return BadRequest($"Dynamic authentication with scheme '{scheme}', does not exist.");
        }

        // Removing a certificate counts as an update of the scheme, so CanUpdate decides it.
        var authz = await this.authorizationHandler.CanUpdate(foundDynamicAuthDto);
        if (!authz.IsAuthorized)
        {
            this.audit.RecordUnauthorizedFailure(AuditActions.ActionRemoveSpSigningCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, foundDynamicAuthDto.DisplayName);
            return Unauthorized(authz.FailureAdvice);
        }
        
        try
        {
            // Only the signing slot is cleared; the service returns nothing, and success is
            // assumed unless it throws.
            await service.RemoveSpCertificate(scheme, SpCertificates.SigningCert);
            
            logger.LogInformation(Events.WebEventIdTypes.CreatingDynamicAuthentication, "Deleting DynamicAuthentication");
            
            var auditDescriptingText = new CYDETRA.Audit.FormattedString(AuditDescriptions.SuccessRemoveSpSigningCertificateFromSamlDynamicAuthentication, this.audit.GetResourceActor().DisplayName, scheme);
            this.audit.RecordSuccess(AuditActions.ActionRemoveSpSigningCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, scheme, auditDescriptingText);
            
            // Answers 200 with no body, while Delete answers 204.
            return Ok();
        }
        catch (DynamicAuthenticationRemoveCertificateFailureException ex)
        {
            this.audit.RecordFailure(AuditActions.ActionRemoveSpSigningCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, foundDynamicAuthDto.DisplayName);
            return BadRequest(ex.Message);
        }
    }
    
    /// <summary>
    /// Removes the Saml SP Encryption certificate of the DynamicAuthentication Authentication Scheme.
    /// </summary>
    /// <param name="scheme">The authentication scheme model to use to remove the certificate.</param>
    /// <returns></returns>
    [HttpDelete("{scheme}/saml/sp/encryption-certificate")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [Produces("application/json")]
    public async Task<IActionResult> RemoveSpEncryptionCertificate([FromRoute] string scheme)
    {
        // Unlike the signing variant, this failure entry passes the scheme and an empty name.
        if (string.IsNullOrWhiteSpace(scheme))
        {
            this.audit.RecordFailure(AuditActions.ActionRemoveSpEncryptionCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, string.Empty);
            return BadRequest("scheme cannot be empty.");
        }
        
        var foundDynamicAuth = await service.GetByScheme(scheme);
        var foundDynamicAuthDto = foundDynamicAuth?.ToDto();

        // An unknown scheme gives 400, as in the other certificate actions.
        if (foundDynamicAuthDto is null)
        {
            this.audit.RecordFailure(AuditActions.ActionRemoveSpEncryptionCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, string.Empty);
            return BadRequest($"Dynamic authentication with scheme '{scheme}', does not exist.");
        }

        var authz = await this.authorizationHandler.CanUpdate(foundDynamicAuthDto);
        if (!authz.IsAuthorized)
        {
            // Here the unauthorized entry carries empty resource id and name even though the
            // stored record is known.
            this.audit.RecordUnauthorizedFailure(AuditActions.ActionRemoveSpEncryptionCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
            return Unauthorized(authz.FailureAdvice);
        }
        
        try
        {
            // Only the encryption slot is cleared through the same service method used for the
            // signing certificate.
            await service.RemoveSpCertificate(scheme, SpCertificates.EncryptionCert);
            
            logger.LogInformation(Events.WebEventIdTypes.CreatingDynamicAuthentication, "Deleting DynamicAuthentication");
            
            var auditDescriptingText = new CYDETRA.Audit.FormattedString(AuditDescriptions.SuccessRemoveSpEncryptionCertificateFromSamlDynamicAuthentication, this.audit.GetResourceActor().DisplayName, scheme);
            this.audit.RecordSuccess(AuditActions.ActionRemoveSpEncryptionCertificateFromSamlDynamicAuthentication, 
                                     AuditableResourceType.DynamicAuthentication, scheme, scheme, auditDescriptingText);
            
            return Ok();
        }
        catch (DynamicAuthenticationRemoveCertificateFailureException ex)
        {
            this.audit.RecordFailure(AuditActions.ActionRemoveSpEncryptionCertificateFromSamlDynamicAuthentication, AuditableResourceType.DynamicAuthentication, scheme, foundDynamicAuthDto.DisplayName);
            return BadRequest(ex.Message);
        }
    }
    
    /// <summary>
    /// Gets a Dynamic Authentication IDP's discovery document.
    /// </summary>
    /// <param name="authority">URL for the IDP.</param>
    /// <returns>An <see cref="DiscoveryDocument"/>.</returns>
    [HttpGet("DiscDoc")]
    [ProducesResponseType(typeof(DiscoveryDocument), 200)]
    [ProducesResponseType(204)]
    [Produces("application/json")]
    public async Task<IActionResult> GetDiscDoc([FromQuery] string authority)
    {
        // The probe asks only for general view rights, checked against a blank DTO.
        var authz = await this.authorizationHandler.CanView(new DynamicAuthenticationDto());
        if (!authz.IsAuthorized)
        {
            this.audit.RecordUnauthorizedFailure(AuditActions.ActionGetDiscoveryDocumentForAuthority, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
            return Unauthorized(authz.FailureAdvice);
        }

        // The authority is checked only for presence; fetching and parsing the URL is left to the
        // validator.
        if (string.IsNullOrWhiteSpace(authority))
        {
            this.audit.RecordFailure(AuditActions.ActionGetDiscoveryDocumentForAuthority, AuditableResourceType.DynamicAuthentication, authority, string.Empty);
            return BadRequest("authority is required.");
        }
        
        try
        {
            // The validator fetches the discovery document from the given authority; a successful
            // fetch is not audited.
            var discDoc = await this.dynamicAuthUrlValidator.GetDiscoveryDoc(authority);
            // A null document gives 204 with no body, so callers can tell "no document found"
            // apart from an error, which gives 400.
            return discDoc is null ? NoContent() : Ok(discDoc);
        }
        catch (Exception e)
        {
            this.audit.RecordFailure(AuditActions.ActionGetDiscoveryDocumentForAuthority, AuditableResourceType.DynamicAuthentication, authority, string.Empty);
            return BadRequest(e.Message);
        }
    }

    /// <summary>
    /// Validates the supplied metadataUrl is a valid SAML metadata address url.
    /// </summary>
    /// <returns></returns>
    [HttpGet("SAML/ValidateMetadataAddr")]
    [ProducesResponseType(204)]
    [ProducesResponseType(406)]
    public async Task<IActionResult> ValidateMetadataAddr([FromQuery] string metadataUrl)
    {
        // Like GetDiscDoc, this needs only general view rights.
        var authz = await this.authorizationHandler.CanView(new DynamicAuthenticationDto());
        if (!authz.IsAuthorized)
        {
            this.audit.RecordUnauthorizedFailure(AuditActions.ActionValidateMetadataAddr, AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
            return Unauthorized(authz.FailureAdvice);
        }

        // An empty or whitespace-only URL is refused before any outbound request is made.
        if (string.IsNullOrWhiteSpace(metadataUrl))
        {
            this.audit.RecordFailure(AuditActions.ActionValidateMetadataAddr, AuditableResourceType.DynamicAuthentication, metadataUrl, string.Empty);
            return BadRequest("metadataUrl is required.");
        }
        
        try
        {
            // The validator decides whether the address serves valid SAML metadata; exceptions
            // from it are caught below.
            var isValid = await this.dynamicAuthUrlValidator.ValidateMetadataAddress(metadataUrl);
            // A valid address gives 204 with no body and an invalid one gives 406, so the answer
            // lies only in the status code.
            return isValid ? NoContent() : StatusCode(406);
        }
        catch (Exception e)
        {
            // Failures from the validator are audited with the URL as the resource id, and its
            // message is returned as a 400.
            this.audit.RecordFailure(AuditActions.ActionValidateMetadataAddr, AuditableResourceType.DynamicAuthentication, metadataUrl, string.Empty);
            return BadRequest(e.Message);
        }
    }
}

/*
 * Exposes admin operations over dynamic authentication providers, each identified by a scheme
 * string: paged listing, lookup, create, update and delete, replacing or removing a provider's
 * SAML SP signing and encryption certificates, and two probes that fetch a discovery document or
 * check a metadata address. Each action follows the same pattern: check authorization, reject bad
 * input, call the dynamic authentication service or URL validator, then record one audit event for
 * the outcome and turn it into an HTTP result. Actions that create or list authorize against an
 * empty DTO. Actions that change an existing provider load it first, so authorization can be
 * checked against the stored record. Service exceptions specific to each action become 400
 * responses.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AdminUI.Features.DynamicAuthentication;
using GalviZa.Manager.Auditing;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CYDETRA.Audit;

namespace GalviZa.Manager.UI.Controllers.Internal
{
	// Reached through IDynamicAuthenticationInternalController only: its route attributes stay unrouted.
	[NonController]
	public class DynamicAuthenticationInternalController : ControllerBase, IDynamicAuthenticationInternalController
	{
		/// <summary>
		/// Every dependency is set once in the constructor and never reassigned; each action reads
		/// the same instances.
		/// </summary>
		private readonly IDynamicAuthenticationService service;
		private readonly ILogger<DynamicAuthenticationInternalController> logger;
		private readonly IRecordAuditEventsService audit;
		private readonly IAuthorizationHandler authorizationHandler;
		private readonly IDynamicAuthUrlValidator dynamicAuthUrlValidator;
		private readonly IAuditDescriptionService auditDescription;

		/// <summary>
		/// Each argument is checked for null here, so the action methods can use the fields without
		/// null checks of their own.
		/// </summary>
		public DynamicAuthenticationInternalController(
			IDynamicAuthenticationService dynamicAuthService,
			ILogger<DynamicAuthenticationInternalController> logger,
			IRecordAuditEventsService audit,
			IAuthorizationHandler authorizationHandler,
			IDynamicAuthUrlValidator dynamicAuthUrlValidator,
			IAuditDescriptionService auditDescription)
		{
			this.service = dynamicAuthService ?? throw new ArgumentNullException(nameof(dynamicAuthService));
			this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
			this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
			this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
			this.dynamicAuthUrlValidator = dynamicAuthUrlValidator ?? throw new ArgumentNullException(nameof(dynamicAuthUrlValidator));
			this.auditDescription = auditDescription ?? throw new ArgumentNullException(nameof(auditDescription));
		}

		#region Basic endpoints

		/// <summary>
		/// Returns the service's flag wrapped in an object with a single Valid property; this
		/// action neither checks authorization nor records an audit event.
		/// </summary>
		[HttpGet("validate")]
		public async Task<IActionResult> Validate()
		{
			var valid = await this.service.IsValid();

			return this.Ok(new { Valid = valid });
		}

		/// <summary>
		/// Query values are passed straight to the service, with defaults of page 1 and 25 items
		/// per page; scheme and filters default to null.
		/// </summary>
		[HttpGet]
		public async Task<IActionResult> Get([FromQuery] int page = 1, [FromQuery] int pageSize = 25, [FromQuery] string scheme = null, [FromQuery] string filters = null)
		{
			// View rights are checked against an empty DTO, so the decision cannot depend on any
			// particular provider's data.
			var authResult = await this.authorizationHandler.CanView(new DynamicAuthenticationDto());
			if (!authResult.IsAuthorized)
			{
				audit.RecordUnauthorizedFailure("ActionGetDynamicAuthentication", AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
				return this.Unauthorized(authResult.FailureAdvice);
			}

			var models = await this.service.Get(page, pageSize, scheme, filters);
			// Only the Results page is converted to DTOs; the paging figures are copied unchanged
			// into the response below.
			var dtos = models.Results.Select(model => model.ToDto()).ToList();
			// A null scheme is audited as a read of all providers. Any other value, for example
			// "oidc", uses that scheme as the audit resource id and in the description.
			if (scheme == null)
				audit.RecordSuccess("ActionGetDynamicAuthentication", AuditableResourceType.DynamicAuthentication, AuditResourceIdentifier.All, AuditResourceIdentifier.All, new FormattedString(
						"SuccessGetDynamicAuthentications",
						audit.GetResourceActor().DisplayName
					));
			else
				audit.RecordSuccess("ActionGetDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, AuditResourceIdentifier.All, new FormattedString(
							"SuccessGetDynamicAuthenticationByScheme",
							audit.GetResourceActor().DisplayName,
							scheme
						));

			// The service's paging metadata is rebuilt around the DTO list, so a service result
			// with TotalCount 60 and PageSize 25 keeps those numbers alongside the converted
			// items.
			return new OkObjectResult(new PagedResult<DynamicAuthenticationDto>
			{
				PageCount = models.PageCount,
				TotalCount = models.TotalCount,
				CurrentPage = models.CurrentPage,
				PageSize = models.PageSize,
				Results = dtos,
				IsSorted = models.IsSorted
			});
		}

		/// <summary>
		/// Authorization comes before input checks here, so an unauthorized caller gets 401 even
		/// when the scheme is blank.
		/// </summary>
		[HttpGet("{scheme}")]
		public async Task<IActionResult> GetByScheme(string scheme)
		{
			var authResult = await this.authorizationHandler.CanView(new DynamicAuthenticationDto());
			if (!authResult.IsAuthorized)
			{
				audit.RecordUnauthorizedFailure("ActionGetBySchemeDynamicAuthentication", AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
				return this.Unauthorized(authResult.FailureAdvice);
			}

			// Blank or whitespace-only schemes are rejected before any lookup, so the service is
			// never asked for an empty key.
			if (string.IsNullOrWhiteSpace(scheme))
			{
				audit.RecordFailure("ActionGetBySchemeDynamicAuthentication", AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
				return new BadRequestObjectResult("scheme is required.");
			}

			// A null return from the service means no provider exists for the scheme; that case is
			// answered with 404.
			var model = await this.service.GetByScheme(scheme);
			if (model == null)
			{
				audit.RecordFailure("ActionGetBySchemeDynamicAuthentication", AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
				return this.NotFound($"Dynamic provider with scheme '${scheme}' not found.");
			}

			var dto = model.ToDto();
			// The success audit description uses the provider's display name, while the audit
			// resource id stays the scheme.
			var description = new FormattedString(
					"SuccessGetDynamicAuthenticationByScheme",
					audit.GetResourceActor().DisplayName,
					model.DisplayName
				);
			audit.RecordSuccess("ActionGetBySchemeDynamicAuthentication", AuditableResourceType.DynamicAuthentication, model.Scheme, model.DisplayName, description);
			return this.Ok(dto);
		}

		/// <summary>
		/// Creation checks create rights on an empty DTO first, then requires both a body and a
		/// non-empty Scheme before the service is called.
		/// </summary>
		[HttpPost]
		public async Task<IActionResult> Create(DynamicAuthenticationDto dynamicAuthentication)
		{
			var authResult = await this.authorizationHandler.CanCreate(new DynamicAuthenticationDto());
			if (!authResult.IsAuthorized)
			{
				audit.RecordUnauthorizedFailure("ActionCreateDynamicAuthentication", AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
				return this.Unauthorized(authResult.FailureAdvice);
			}

			if (dynamicAuthentication == null)
			{
				audit.RecordFailure("ActionCreateDynamicAuthentication", AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
				return new BadRequestObjectResult("dynamicAuthentication is required.");
			}

			// IsNullOrEmpty is used here, so a whitespace-only Scheme gets past this check and is
			// passed on to the service.
			if (string.IsNullOrEmpty(dynamicAuthentication.Scheme))
			{
				audit.RecordFailure("ActionCreateDynamicAuthentication", AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
				return new BadRequestObjectResult("Scheme in dynamicAuthentication is required.");
			}

			try
			{
				// The DTO becomes a model for the service, and the response is built from the
				// service's returned model rather than from the request body.
				var result = await this.service.Create(dynamicAuthentication.ToModel());
				var dto = result.ToDto();
				this.logger.LogInformation(1003, "Creating DynamicAuthentication");
				// The create description is produced by the audit description service from the
				// stored result, so the audit records what was saved and not only what was sent.
				audit.RecordSuccess("ActionCreateDynamicAuthentication", AuditableResourceType.DynamicAuthentication, result.Scheme, dynamicAuthentication.Scheme,
							new FormattedString(
							"SuccessCreateDynamicAuthentication",
							audit.GetResourceActor().DisplayName,
							dynamicAuthentication.Scheme,
							this.auditDescription.BuildCreateDescription(result)
						));
				// The 201 response carries the new provider's scheme as its route value and the
				// created DTO as its body.
				return this.CreatedAtAction(nameof(Create), "DynamicAuthentication", new
				{
					scheme = result.Scheme
				}, dto);
			}
			catch (DynamicAuthenticationAlreadyExistsException ex)
			{
				// Both duplicate-scheme and creation failures from the service become 400 with the
				// exception message; any other exception type is not caught here.
				audit.RecordFailure("ActionCreateDynamicAuthentication", AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
				return this.BadRequest(ex.Message);
			}
			catch (DynamicAuthenticationCreationFailureException ex)
			{
				audit.RecordFailure("ActionCreateDynamicAuthentication", AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
				return this.BadRequest(ex.Message);
			}
		}

		/// <summary>
		/// Update validates the route scheme and the body first, loads the stored provider, and
		/// only then checks update rights against that stored record.
		/// </summary>
		[HttpPut("{scheme}")]
		public async Task<IActionResult> Update(string scheme, DynamicAuthenticationDto dynamicAuthentication)
		{
			if (string.IsNullOrWhiteSpace(scheme))
			{
				audit.RecordFailure("ActionUpdateDynamicAuthentication", AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
				return new BadRequestObjectResult("scheme cannot be empty");
			}

			if (dynamicAuthentication == null)
			{
				audit.RecordFailure("ActionUpdateDynamicAuthentication", AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
				return new BadRequestObjectResult("dynamicAuthentication is required");
			}

			// The stored record is loaded before the update because it serves two purposes:
			// authorization is checked against it, and it is the "before" side of the audit diff.
			var foundDynamicAuth = await this.service.GetByScheme(scheme);
			var foundDynamicAuthDto = foundDynamicAuth?.ToDto();
			if (foundDynamicAuthDto == null)
			{
				audit.RecordFailure("ActionUpdateDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, dynamicAuthentication.DisplayName);
				return this.NotFound($"Dynamic provider with scheme '${scheme}' not found.");
			}

			// Rights are judged on the record as it is now stored, not on the incoming body.
			var authResult = await this.authorizationHandler.CanUpdate(foundDynamicAuthDto);
			if (!authResult.IsAuthorized)
			{
				audit.RecordUnauthorizedFailure("ActionUpdateDynamicAuthentication", AuditableResourceType.DynamicAuthentication, foundDynamicAuthDto.Scheme, foundDynamicAuthDto.DisplayName);
				return this.Unauthorized(authResult.FailureAdvice);
			}

			try
			{
				// The route scheme overwrites any Scheme in the body. A PUT to /a whose body says
				// "b" therefore updates provider "a".
				dynamicAuthentication.Scheme = scheme;
				var result = await this.service.Update(dynamicAuthentication.ToModel());
				var dto = result.ToDto();
				this.logger.LogInformation(1003, "Updating DynamicAuthentication");
				// The differences description compares the DTO loaded before the update with the
				// DTO of the service's result.
				audit.RecordSuccess("ActionUpdateDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, scheme,
							new FormattedString(
							"SuccessUpdateDynamicAuthentication",
							audit.GetResourceActor().DisplayName,
							dynamicAuthentication.Scheme,
							this.auditDescription.BuildUpdateDifferencesDescription(foundDynamicAuthDto, result.ToDto())
						));
				return this.Ok(dto);
			}
			catch (DynamicAuthenticationUpdateFailureException ex)
			{
				audit.RecordFailure("ActionUpdateDynamicAuthentication", AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
				return this.BadRequest(ex.Message);
			}
		}

		/// <summary>
		/// Delete validates the scheme, confirms the provider exists, and checks delete rights
		/// against it, in that order.
		/// </summary>
		[HttpDelete("{scheme}")]
		public async Task<IActionResult> Delete(string scheme)
		{
			if (string.IsNullOrWhiteSpace(scheme))
			{
				audit.RecordFailure("ActionDeleteDynamicAuthentication", AuditableResourceType.DynamicAuthentication);
				return new BadRequestObjectResult("scheme cannot be empty.");
			}

			var foundDynamicAuth = await this.service.GetByScheme(scheme);
			var foundDynamicAuthDto = foundDynamicAuth?.ToDto();
			if (foundDynamicAuthDto == null)
			{
				// A missing provider gets a failure entry with its own description naming the
				// actor and the requested scheme, followed by 404.
				audit.RecordFailure("ActionDeleteDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, string.Empty, new FormattedString(
							"FailureDeleteDynamicAuthenticationDoesntExist",
							audit.GetResourceActor().DisplayName,
							scheme
						));
				return this.NotFound($"Dynamic provider with scheme '${scheme}' not found.");
			}
			var authResult = await this.authorizationHandler.CanDelete(foundDynamicAuthDto);
			if (!authResult.IsAuthorized)
			{
				audit.RecordUnauthorizedFailure("ActionDeleteDynamicAuthentication", AuditableResourceType.DynamicAuthentication, foundDynamicAuthDto.Scheme, foundDynamicAuthDto.DisplayName);
				return this.Unauthorized(authResult.FailureAdvice);
			}

			try
			{
				// Delete has no result to return, so success is answered with 204 No Content.
				await this.service.Delete(scheme);
				this.logger.LogInformation(1003, "Deleting DynamicAuthentication");
				audit.RecordSuccess("ActionDeleteDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, scheme, new FormattedString(
							"SuccessDeleteDynamicAuthentication",
							audit.GetResourceActor().DisplayName,
							scheme
						));
				return this.NoContent();
			}
			catch (DynamicAuthenticationDeleteFailureException ex)
			{
				// The failure entry reuses the display name loaded before the delete attempt.
				audit.RecordFailure("ActionDeleteDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, foundDynamicAuthDto.DisplayName);
				return this.BadRequest(ex.Message);
			}
		}

		/// <summary>
		/// Replaces the SAML SP signing certificate of an existing provider. A missing scheme is
		/// answered with 400 here, not 404 as in Update and Delete.
		/// </summary>
		[HttpPost("{scheme}/sp-sign-certificate")]
		public async Task<IActionResult> ReplaceSpSigningCertificate(string scheme, [FromBody] CertificateUploadDto certificateUploadDto)
		{
			if (string.IsNullOrWhiteSpace(scheme))
			{
				audit.RecordFailure("ActionReplaceSpSigningCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication);
				return new BadRequestObjectResult("scheme cannot be empty.");
			}

			if (certificateUploadDto == null)
			{
				audit.RecordFailure("ActionReplaceSpSigningCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication);
				return new BadRequestObjectResult("certificateUploadDto cannot be empty.");
			}

			// The provider is loaded before authorization because CanUpdate needs the stored DTO,
			// and because its current certificate is the "before" side of the audit diff.
			var foundDynamicAuth = await this.service.GetByScheme(scheme);
			var foundDynamicAuthDto = foundDynamicAuth?.ToDto();
			if (foundDynamicAuthDto == null)
			{
				audit.RecordFailure("ActionReplaceSpSigningCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, string.Empty);
				return new BadRequestObjectResult($"Dynamic authentication with scheme '${scheme}', does not exist.");
			}

			var authResult = await this.authorizationHandler.CanUpdate(foundDynamicAuthDto);
			if (!authResult.IsAuthorized)
			{
				audit.RecordUnauthorizedFailure("ActionReplaceSpSigningCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, foundDynamicAuthDto.DisplayName);
				return this.Unauthorized(authResult.FailureAdvice);
			}

			try
			{
				// The SpCertificates value selects which certificate slot the service replaces.
				// The service returns the new certificate data, which becomes the response body.
				var result = await this.service.ReplaceSpCertificate(scheme, certificateUploadDto, SpCertificates.SigningCert);
				this.logger.LogInformation(1003, "Updating DynamicAuthentication");
				// The old signing certificate is taken from the record loaded before the
				// replacement, so the diff shows the old value against the new one.
				var updateDescription = this.auditDescription.BuildUpdateDifferencesDescription(foundDynamicAuth.SamlOptions.SigningCertificateDto, result);
				var description = new FormattedString(
					"SuccessUpdateSpSigningCertificateOfSamlDynamicAuthentication",
					audit.GetResourceActor().DisplayName,
					scheme,
					updateDescription
					);
				audit.RecordSuccess("ActionReplaceSpSigningCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, scheme,
					description);
				return this.Ok(result);
			}
			catch (DynamicAuthenticationReplaceCertificateFailureException ex)
			{
				audit.RecordFailure("ActionReplaceSpSigningCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, foundDynamicAuth.DisplayName);
				return this.BadRequest(ex.Message);
			}
		}

		/// <summary>
		/// Same flow as the signing certificate endpoint, but it targets the encryption certificate
		/// slot and compares against the stored EncryptionCertificateDto.
		/// </summary>
		[HttpPost("{scheme}/sp-encryption-certificate")]
		public async Task<IActionResult> ReplaceSpEncryptionCertificate(string scheme, [FromBody] CertificateUploadDto certificateUploadDto)
		{
			if (string.IsNullOrWhiteSpace(scheme))
			{
				audit.RecordFailure("ActionReplaceSpEncryptionCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication);
				return new BadRequestObjectResult("scheme cannot be empty.");
			}

			if (certificateUploadDto == null)
			{
				audit.RecordFailure("ActionReplaceSpEncryptionCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication);
				return new BadRequestObjectResult("certificateUploadDto cannot be empty.");
			}

			var foundDynamicAuth = await this.service.GetByScheme(scheme);
			var foundDynamicAuthDto = foundDynamicAuth?.ToDto();
			if (foundDynamicAuthDto == null)
			{
				audit.RecordFailure("ActionReplaceSpEncryptionCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, string.Empty);
				return new BadRequestObjectResult($"Dynamic authentication with scheme '${scheme}', does not exist.");
			}

			var authResult = await this.authorizationHandler.CanUpdate(foundDynamicAuthDto);
			if (!authResult.IsAuthorized)
			{
				// Unlike the signing variant, the display name here is read from the model rather
				// than the DTO; both come from the same loaded record.
				audit.RecordUnauthorizedFailure("ActionReplaceSpEncryptionCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, foundDynamicAuth.DisplayName);
				return this.Unauthorized(authResult.FailureAdvice);
			}

			try
			{
				var result = await this.service.ReplaceSpCertificate(scheme, certificateUploadDto, SpCertificates.EncryptionCert);
				this.logger.LogInformation(1003, "Updating DynamicAuthentication");
				// The "before" value is the encryption certificate from the record loaded at the
				// start of this request.
				var updateDescription = this.auditDescription.BuildUpdateDifferencesDescription(foundDynamicAuth.SamlOptions.EncryptionCertificateDto, result);
				var description = new FormattedString(
					"SuccessUpdateSpEncryptionCertificateOfSamlDynamicAuthentication",
					audit.GetResourceActor().DisplayName,
					scheme,
					updateDescription
					);
				audit.RecordSuccess("ActionReplaceSpEncryptionCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, scheme,
					description);
				return this.Ok(result);
			}
			catch (DynamicAuthenticationReplaceCertificateFailureException ex)
			{
				audit.RecordFailure("ActionReplaceSpEncryptionCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, foundDynamicAuth.DisplayName);
				return this.BadRequest(ex.Message);
			}
		}

		/// <summary>
		/// Clears the SP signing certificate of an existing provider, after the same existence and
		/// update-rights checks as the replace endpoints.
		/// </summary>
		[HttpDelete("{scheme}/sp-sign-certificate")]
		public async Task<IActionResult> RemoveSpSigningCertificate(string scheme)
		{
			if (string.IsNullOrWhiteSpace(scheme))
			{
				audit.RecordFailure("ActionRemoveSpSigningCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication);
				return new BadRequestObjectResult("scheme cannot be empty.");
			}

			var foundDynamicAuth = await this.service.GetByScheme(scheme);
			var foundDynamicAuthDto = foundDynamicAuth?.ToDto();
			if (foundDynamicAuthDto == null)
			{
				audit.RecordFailure("ActionRemoveSpSigningCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, string.Empty);
				return new BadRequestObjectResult($"Dynamic authentication with scheme '${scheme}', does not exist.");
			}

			var authResult = await this.authorizationHandler.CanUpdate(foundDynamicAuthDto);
			if (!authResult.IsAuthorized)
			{
				audit.RecordUnauthorizedFailure("ActionRemoveSpSigningCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, foundDynamicAuthDto.DisplayName);
				return this.Unauthorized(authResult.FailureAdvice);
			}

			try
			{
				// Removal returns no data, so success is answered with an empty 200 rather than
				// 204.
				await this.service.RemoveSpCertificate(scheme, SpCertificates.SigningCert);
				this.logger.LogInformation(1003, "Deleting DynamicAuthentication");
				audit.RecordSuccess("ActionRemoveSpSigningCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, scheme, new FormattedString(
							"SuccessRemoveSpSigningCertificateFromSamlDynamicAuthentication",
							audit.GetResourceActor().DisplayName,
							scheme
						));
				return this.Ok();
			}
			catch (DynamicAuthenticationRemoveCertificateFailureException ex)
			{
				audit.RecordFailure("ActionRemoveSpSigningCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, foundDynamicAuth.DisplayName);
				return this.BadRequest(ex.Message);
			}
		}

		/// <summary>
		/// Same flow as removing the signing certificate, but it passes the encryption certificate
		/// slot to the service.
		/// </summary>
		[HttpDelete("{scheme}/sp-encryption-certificate")]
		public async Task<IActionResult> RemoveSpEncryptionCertificate(string scheme)
		{
			if (string.IsNullOrWhiteSpace(scheme))
			{
				// This blank-scheme failure passes the scheme and an empty display name to the
				// audit call, unlike the shorter form used by the other certificate endpoints.
				audit.RecordFailure("ActionRemoveSpEncryptionCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, string.Empty);
				return new BadRequestObjectResult("scheme cannot be empty.");
			}

			var foundDynamicAuth = await this.service.GetByScheme(scheme);
			var foundDynamicAuthDto = foundDynamicAuth?.ToDto();
			if (foundDynamicAuthDto == null)
			{
				audit.RecordFailure("ActionRemoveSpEncryptionCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, string.Empty);
				return new BadRequestObjectResult($"Dynamic authentication with scheme '${scheme}', does not exist.");
			}

			var authResult = await this.authorizationHandler.CanUpdate(foundDynamicAuthDto);
			if (!authResult.IsAuthorized)
			{
				// The unauthorized entry here uses empty identifiers, even though the stored
				// record is already loaded.
				audit.RecordUnauthorizedFailure("ActionRemoveSpEncryptionCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
				return this.Unauthorized(authResult.FailureAdvice);
			}

			try
			{
				await this.service.RemoveSpCertificate(scheme, SpCertificates.EncryptionCert);
				this.logger.LogInformation(1003, "Deleting DynamicAuthentication");
				audit.RecordSuccess("ActionRemoveSpEncryptionCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, scheme, new FormattedString(
							"SuccessRemoveSpEncryptionCertificateFromSamlDynamicAuthentication",
							audit.GetResourceActor().DisplayName,
							scheme
						));
				return this.Ok();
			}
			catch (DynamicAuthenticationRemoveCertificateFailureException ex)
			{
				audit.RecordFailure("ActionRemoveSpEncryptionCertificateFromSamlDynamicAuthentication", AuditableResourceType.DynamicAuthentication, scheme, foundDynamicAuth.DisplayName);
				return this.BadRequest(ex.Message);
			}
		}

		/// <summary>
		/// Fetches the discovery document for the given authority through the URL validator, after
		/// view rights and a non-blank authority are confirmed.
		/// </summary>
		[HttpGet("discovery-document")]
		public async Task<IActionResult> GetDiscDoc([FromQuery] string authority)
		{
			var authResult = await this.authorizationHandler.CanView(new DynamicAuthenticationDto());
			if (!authResult.IsAuthorized)
			{
				audit.RecordUnauthorizedFailure("ActionGetDiscoveryDocumentForAuthority", AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
				return this.Unauthorized(authResult.FailureAdvice);
			}

			if (string.IsNullOrWhiteSpace(authority))
			{
				audit.RecordFailure("ActionGetDiscoveryDocumentForAuthority", AuditableResourceType.DynamicAuthentication, authority, string.Empty);
				return new BadRequestObjectResult("authority is required.");
			}

			try
			{
				var discDoc = await this.dynamicAuthUrlValidator.GetDiscoveryDoc(authority);
				// A null document gives 204, and any document is returned with 200. No success
				// audit event is recorded for this probe.
				return discDoc == null ? NoContent() : Ok(discDoc);
			}
			catch (Exception ex)
			{
				audit.RecordFailure("ActionGetDiscoveryDocumentForAuthority", AuditableResourceType.DynamicAuthentication, authority, string.Empty);
				return BadRequest(ex.Message);
			}
		}

		/// <summary>
		/// Asks the URL validator whether the metadata address is acceptable and maps its answer to
		/// a status code.
		/// </summary>
		[HttpGet("validate-metadata-addr")]
		public async Task<IActionResult> ValidateMetadataAddr([FromQuery] string metadataUrl)
		{
			var authResult = await this.authorizationHandler.CanView(new DynamicAuthenticationDto());
			if (!authResult.IsAuthorized)
			{
				audit.RecordUnauthorizedFailure("ActionValidateMetadataAddr", AuditableResourceType.DynamicAuthentication, string.Empty, string.Empty);
				return this.Unauthorized(authResult.FailureAdvice);
			}

			if (string.IsNullOrWhiteSpace(metadataUrl))
			{
				audit.RecordFailure("ActionValidateMetadataAddr", AuditableResourceType.DynamicAuthentication, metadataUrl, string.Empty);
				return new BadRequestObjectResult("metadataUrl is required.");
			}

			try
			{
				var result = await this.dynamicAuthUrlValidator.ValidateMetadataAddress(metadataUrl);
				// True gives 204 with no body and false gives 406. For example, a validator result
				// of false for a given URL yields status 406, and no audit entry is written for
				// either outcome.
				return result ? NoContent() : StatusCode(406);
			}
			catch (Exception ex)
			{
				// Exceptions from validation are caught here and become 400 with the message,
				// audited with the URL as the resource id.
				audit.RecordFailure("ActionValidateMetadataAddr", AuditableResourceType.DynamicAuthentication, metadataUrl, string.Empty);
				return BadRequest(ex.Message);
			}
		}

		#endregion
	}
}

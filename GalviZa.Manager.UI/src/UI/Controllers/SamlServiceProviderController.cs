/*
 * Manages the SAML service-provider settings of one client, whose clientId comes from the route.
 * Each action follows the same pipeline: it checks authorization against a fresh BaseClient, then
 * refuses with 507 and a compatibility error code when the database cannot hold SAML data, then
 * calls the configuration service. It maps the results through the mapper and records an audit
 * event for each success or failure. A NoSuchSamlServiceProviderException from the service becomes
 * a 404. The order of steps differs between actions: reads look up the provider first, and
 * certificate uploads reject a null body first.
 */
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
using GalviZa.Manager.BusinessLogic.Mappers;
using GalviZa.Manager.BusinessLogic.Models;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.Models.SAML;
using GalviZa.Manager.UI.Attributes;
using Microsoft.AspNetCore.Mvc;
using System.Net;
using System.Net.Mime;
using System.Security.Cryptography.X509Certificates;

namespace GalviZa.Manager.UI.Controllers
{
    /// <summary>
    /// The same actions answer under either route template.
    /// </summary>
    [ConditionalRoute("/Clients/{clientId}/saml", "/application/Clients/{clientId}/saml")]
    [RouteParamDecode("clientId", 2)]
    public class SamlServiceProviderController : Controller
    {
        private readonly IAuditSamlServiceProviderConfiguration auditing;
        private readonly IConfigureSamlServiceProvider configurationService;
        private readonly IServiceProviderMapper serviceProviderMapper;
        private readonly IAuthorizationHandler authorizationHandler;
        private readonly IDatabaseValidator databaseValidator;

        /// <summary>
        /// Dependency injection uses this constructor; it supplies a new ServiceProviderMapper so
        /// that callers need not register one.
        /// </summary>
        public SamlServiceProviderController(
            IConfigureSamlServiceProvider configurationService,
            IAuditSamlServiceProviderConfiguration auditing,
            IAuthorizationHandler authorizationHandler,
            IDatabaseValidator databaseValidator)
            : this(configurationService, auditing, new ServiceProviderMapper(), authorizationHandler, databaseValidator)
        {
        }
        /// <summary>
        /// This constructor lets a different mapper be supplied. All five dependencies are checked
        /// for null here, so the action methods never check them again.
        /// </summary>
        internal SamlServiceProviderController(
            IConfigureSamlServiceProvider configurationService,
            IAuditSamlServiceProviderConfiguration auditing,
            IServiceProviderMapper serviceProviderMapper,
            IAuthorizationHandler authorizationHandler,
            IDatabaseValidator databaseValidator)
        {
            this.configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
            this.auditing = auditing ?? throw new ArgumentNullException(nameof(auditing));
            this.serviceProviderMapper = serviceProviderMapper ?? throw new ArgumentNullException(nameof(serviceProviderMapper));
            this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
            this.databaseValidator = databaseValidator ?? throw new ArgumentNullException(nameof(databaseValidator));
        }

        [HttpGet]
        [Produces(MediaTypeNames.Application.Json)]
        [ProducesResponseType(typeof(SamlServiceProviderDTO), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        public async Task<ObjectResult> GetServiceProviderConfiguration(string clientId)
        {
            // The lookup runs before authorization so that the unauthorised audit entry can carry
            // the provider's name. When the provider is missing, the entry gets an empty name
            // instead.
            ISamlServiceProvider? serviceProvider = await this.configurationService.FindServiceProviderByClientDbId(clientId);

            IAuthorizationResult authResult = await authorizationHandler.CanView(new BaseClient());
            if (!authResult.IsAuthorized)
            {
                auditing.RecordUnauthorisedFailure(clientId, serviceProvider?.Name ?? string.Empty);
                return Unauthorized(authResult.FailureAdvice);
            }

            // The capability check runs after authorization, so a caller without rights gets 401
            // before learning anything about the database. A failure returns 507 with a
            // one-element array holding the error code.
            if (!databaseValidator.IsSamlCapable())
            {
                return new ObjectResult(new[] { ErrorCodeConstants.DatabaseErrors.SamlCompatibility })
                {
                    StatusCode = StatusCodes.Status507InsufficientStorage
                };
            }

            // The missing-provider case is handled only after authorization and the capability
            // check. An unauthorised request for an unknown client therefore still gets 401, not
            // 404.
            if (serviceProvider == null)
            {
                auditing.RecordGetFailure(clientId);
                return NotFound("SAML client (" + clientId + ") not found");
            }

            SamlServiceProviderDTO model = serviceProviderMapper.Map(serviceProvider);

            auditing.RecordGetSuccess(serviceProvider);
            return Ok(model);
        }

        /// <summary>
        /// The vendor media types restrict action selection. A request whose Content-Type does not
        /// match the Consumes type does not reach this method; the framework answers 415 instead.
        /// </summary>
        [HttpPut]
        [Consumes("application/vnd.adminui.sam-client-update-v2+json")]
        [Produces("application/vnd.adminui.saml-client-v2+json")]
        [ProducesResponseType(typeof(SamlServiceProviderDTO), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        public async Task<ObjectResult> UpdateServiceProviderConfiguration(string clientId, [FromBody] UpdateSamlServiceProviderDTO update)
        {
            // The try covers the authorization, the capability check and the mapping, but only
            // NoSuchSamlServiceProviderException is caught. Any other exception escapes the
            // action.
            try
            {
                IAuthorizationResult authResult = await authorizationHandler.CanUpdate(new BaseClient());
                if (!authResult.IsAuthorized)
                {
                    auditing.RecordUnauthorisedFailure(clientId, string.Empty);
                    return Unauthorized(authResult.FailureAdvice);
                }

                if (!databaseValidator.IsSamlCapable())
                {
                    return new ObjectResult(new[] { ErrorCodeConstants.DatabaseErrors.SamlCompatibility })
                    {
                        StatusCode = StatusCodes.Status507InsufficientStorage
                    };
                }

                // The mapper combines the route clientId with the body into the service's request
                // model. The response is built from result.Current, so it shows the state the
                // service returns after the update, not the submitted values.
                ServiceProviderUpdateRequest serviceModel = serviceProviderMapper.MapToServiceModel(clientId, update);
                SamlServiceProviderUpdateResult result = await configurationService.UpdateServiceProviderForClient(serviceModel);
                SamlServiceProviderDTO responseDTO = serviceProviderMapper.Map(result.Current);

                auditing.RecordUpdateSuccess(result);

                return Ok(responseDTO);
            }
            catch (NoSuchSamlServiceProviderException)
            {
                auditing.RecordUpdateFailed(clientId);
                return NotFound("");
            }
        }

        /// <summary>
        /// Both accepted media types bind the body to an X509Certificate2. A body that yields no
        /// certificate arrives as null.
        /// </summary>
        [HttpPut("certificates/encryption")]
        [Consumes("application/x-x509-ca-cert", "application/x-x509-ca-cert-base64")]
        [Produces(MediaTypeNames.Application.Json)]
        [ProducesResponseType(typeof(CertificateDescriptionDTO), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        public async Task<ObjectResult> SetEncryptionCertificate(string clientId, [FromBody] X509Certificate2? certificate)
        {
            // The null check comes before authorization, so a malformed certificate gets 400 and a
            // failure audit even when the caller lacks update rights.
            if (certificate == null)
            {
                auditing.RecordSetEncryptionCertificateFailed(clientId);
                return BadRequest("Invalid Certificate");
            }

            try
            {
                IAuthorizationResult authResult = await authorizationHandler.CanUpdate(new BaseClient());
                if (!authResult.IsAuthorized)
                {
                    auditing.RecordUnauthorisedFailure(clientId, string.Empty);
                    return Unauthorized(authResult.FailureAdvice);
                }

                if (!databaseValidator.IsSamlCapable())
                {
                    return new ObjectResult(new[] { ErrorCodeConstants.DatabaseErrors.SamlCompatibility })
                    {
                        StatusCode = StatusCodes.Status507InsufficientStorage
                    };
                }

                CertificateUpdateResult result = await configurationService.SetEncryptionCertificate(clientId, certificate);
                
                // The response describes the certificate that was submitted, not data taken from
                // the service result.
                CertificateDescriptionDTO model = serviceProviderMapper.Map(certificate);
                
                // The outcome picks the audit event. When result.From is null, the change is
                // recorded as a first set; otherwise it is recorded as a replacement of an
                // existing encryption certificate.
                if (result.From == null)
                {
                    auditing.RecordSetEncryptionCertificateSuccess(result);
                }
                else
                {
                    auditing.RecordReplaceEncryptionCertificateSuccess(result);
                }
                
                return Ok(model);
            }
            catch (NoSuchSamlServiceProviderException)
            {
                auditing.RecordSetEncryptionCertificateFailed(clientId);
                return NotFound("");
            }
        }

        /// <summary>
        /// Authorization and the capability check sit outside the try here, so only the service
        /// call can turn into a 404.
        /// </summary>
        [HttpDelete("certificates/encryption")]
        [Produces(MediaTypeNames.Application.Json)]
        [ProducesResponseType((int)HttpStatusCode.NoContent)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        public async Task<IActionResult> RemoveEncryptionCertificate(string clientId)
        {
            IAuthorizationResult authResult = await authorizationHandler.CanUpdate(new BaseClient());
            if (!authResult.IsAuthorized)
            {
                auditing.RecordUnauthorisedFailure(clientId, string.Empty);
                return Unauthorized(authResult.FailureAdvice);
            }

            if (!databaseValidator.IsSamlCapable())
            {
                return new ObjectResult(new[] { ErrorCodeConstants.DatabaseErrors.SamlCompatibility })
                {
                    StatusCode = StatusCodes.Status507InsufficientStorage
                };
            }

            try
            {
                // The result is used only for auditing; the client gets 204 with no body.
                RemoveCertificateResult result = await configurationService.RemoveEncryptionCertificate(clientId);
                
                auditing.RecordRemoveEncryptionCertificateSuccess(result);
                
                return NoContent();
            }
            catch (NoSuchSamlServiceProviderException)
            {
                auditing.RecordRemoveEncryptionCertificateFailed(clientId);
                return NotFound("");
            }

        }

        /// <summary>
        /// Signing certificates are added with POST and removed one at a time by thumbprint, so a
        /// client can hold several. Adding the same certificate twice is reported as 409.
        /// </summary>
        [HttpPost("certificates/signing")]
        [Consumes("application/x-x509-ca-cert", "application/x-x509-ca-cert-base64")]
        [Produces(MediaTypeNames.Application.Json)]
        [ProducesResponseType(typeof(CertificateDescriptionDTO), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [ProducesResponseType((int)HttpStatusCode.Conflict)]
        public async Task<ObjectResult> AddSigningCertificate(string clientId, [FromBody] X509Certificate2? certificate)
        {
            // As with the encryption certificate, a null body is rejected and audited before
            // authorization runs.
            if (certificate == null)
            {
                auditing.RecordAddSigningCertificateFailed(clientId);
                return BadRequest("Invalid Certificate");
            }
            IAuthorizationResult authResult = await authorizationHandler.CanUpdate(new BaseClient());
            if (!authResult.IsAuthorized)
            {
                auditing.RecordUnauthorisedFailure(clientId, string.Empty);
                return Unauthorized(authResult.FailureAdvice);
            }

            if (!databaseValidator.IsSamlCapable())
            {
                return new ObjectResult(new[] { ErrorCodeConstants.DatabaseErrors.SamlCompatibility })
                {
                    StatusCode = StatusCodes.Status507InsufficientStorage
                };
            }

            try
            {
                AddCertificateResult result = await configurationService.AddSigningCertificate(clientId, certificate);

                CertificateDescriptionDTO model = serviceProviderMapper.Map(certificate);

                auditing.RecordAddSigningCertificateSuccess(result);

                return Ok(model);
            }
            catch (DuplicateCertificateException)
            {
                auditing.RecordAddSigningCertificateFailed(clientId);
                return Conflict("");
            }
            catch (NoSuchSamlServiceProviderException)
            {
                auditing.RecordAddSigningCertificateFailed(clientId);
                return NotFound("");
            }
        }

        /// <summary>
        /// The thumbprint is taken from the route and passed to the service unchanged.
        /// </summary>
        [HttpDelete("certificates/signing/{thumbprint}")]
        [Produces(MediaTypeNames.Application.Json)]
        [ProducesResponseType((int)HttpStatusCode.NoContent)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        public async Task<IActionResult> RemoveSigningCertificate(string clientId, string thumbprint)
        {
            IAuthorizationResult authResult = await authorizationHandler.CanUpdate(new BaseClient());
            if (!authResult.IsAuthorized)
            {
                auditing.RecordUnauthorisedFailure(clientId, string.Empty);
                return Unauthorized(authResult.FailureAdvice);
            }

            if (!databaseValidator.IsSamlCapable())
            {
                return new ObjectResult(new[] { ErrorCodeConstants.DatabaseErrors.SamlCompatibility })
                {
                    StatusCode = StatusCodes.Status507InsufficientStorage
                };
            }

            try
            {
                RemoveCertificateResult result = await configurationService.RemoveSigningCertificate(clientId, thumbprint);

                auditing.RecordRemoveSigningCertificateSuccess(result);

                return NoContent();
            }
            catch (NoSuchSamlServiceProviderException)
            {
                auditing.RecordRemoveSigningCertificateFailed(clientId);
                // Unlike the other not-found responses in this class, this one is returned with no
                // body.
                return NotFound();
            }
        }
    }
}

using GalviZa.Manager.Auditing;
using GalviZa.Manager.BusinessLogic.Mappers;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
using GalviZa.Manager.Controllers;
using GalviZa.Manager.Mappers;
using GalviZa.Manager.Models.SAML;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Security.Cryptography.X509Certificates;

namespace GalviZa.Manager.Controllers
{
    /// <summary>
    /// Admin endpoints for a client's SAML service-provider settings and certificates. Each action
    /// checks permission against a fresh DuendeClient, so the decision can't depend on the specific
    /// client, and it audits success, failure and unauthorised outcomes.
    /// </summary>
    // Another generation: its routes are served by GalviZa.Manager.UI.Controllers.SamlServiceProviderController.
    [NonController]
    public class SamlServiceProviderController : ControllerBase
    {
        private readonly IAuditSamlServiceProviderConfiguration auditing;
        private readonly IConfigureSamlServiceProvider configurationService;
        private readonly IServiceProviderMapper serviceProviderMapper;
        private readonly Authorization.IAuthorizationHandler authorizationHandler;

        /// <summary>
        /// The public constructor always supplies the default ServiceProviderMapper; the internal
        /// overload lets a different mapper be passed in.
        /// </summary>
        public SamlServiceProviderController(IConfigureSamlServiceProvider configurationService, IAuditSamlServiceProviderConfiguration auditing, Authorization.IAuthorizationHandler authorizationHandler)
            : this(configurationService, auditing, new ServiceProviderMapper(), authorizationHandler)
        {
        }

        internal SamlServiceProviderController(IConfigureSamlServiceProvider configurationService, IAuditSamlServiceProviderConfiguration auditing, IServiceProviderMapper serviceProviderMapper, Authorization.IAuthorizationHandler authorizationHandler)
        {
            this.configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
            // Only configurationService and authorizationHandler are null-checked; a null auditing
            // or mapper fails only when an action first uses it.
            this.auditing = auditing;
            this.serviceProviderMapper = serviceProviderMapper;
            this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
        }

        /// <summary>
        /// Returns the SAML2 configuration of a service provider for the client, if it exists.
        /// </summary>
        /// <param name="clientId">The client to perform the update on.</param>
        /// <returns></returns>
        [HttpGet("/Clients/{clientId}/saml")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(SamlServiceProviderDTO), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ObjectResult> GetServiceProviderConfiguration(string clientId)
        {
            // The lookup runs before the permission check so an unauthorised attempt can still be
            // audited with the provider's name, or an empty name when the client has no SAML
            // provider.
            var serviceProvider = await configurationService.FindServiceProviderByClientDbId(clientId);

            var authorization = await authorizationHandler.CanView(new DuendeClient());
            if (!authorization.IsAuthorized)
            {
                auditing.RecordUnauthorisedFailure(clientId, serviceProvider?.Name ?? string.Empty);
                return Unauthorized(authorization.FailureAdvice);
            }

            // Not-found is decided only after authorization, so an unauthorised caller gets 401
            // and never learns whether the client exists.
            if (serviceProvider is null)
            {
                auditing.RecordGetFailure(clientId);
                return NotFound($"SAML client ({clientId}) not found");
            }

            var resultDTO = serviceProviderMapper.Map(serviceProvider);

            auditing.RecordGetSuccess(serviceProvider);

            return Ok(resultDTO);
        }

        /// <summary>
        /// Update the SAML2 configuration of a service provider.
        /// </summary>
        /// <param name="clientId">The client to perform the update on.</param>
        /// <param name="update">The configuration fields to update.</param>
        /// <returns>DTO after the update</returns>
        [HttpPut("/Clients/{clientId}/saml")]
        [Produces("application/vnd.adminui.saml-client-v2+json")]
        [Consumes("application/vnd.adminui.sam-client-update-v2+json")]
        [ProducesResponseType(typeof(SamlServiceProviderDTO), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ObjectResult> UpdateServiceProviderConfiguration(string clientId, [FromBody] UpdateSamlServiceProviderDTO update)
        {
            // Only NoSuchSamlServiceProviderException becomes 404; any other failure from mapping
            // or the service propagates out of the action.
            try
            {
                var authorization = await authorizationHandler.CanUpdate(new DuendeClient());
                if (!authorization.IsAuthorized)
                {
                    // No lookup happens before this check, so the audit entry carries an empty
                    // provider name.
                    auditing.RecordUnauthorisedFailure(clientId, string.Empty);
                    return Unauthorized(authorization.FailureAdvice);
                }

                var request = serviceProviderMapper.MapToServiceModel(clientId, update);
                var result = await this.configurationService.UpdateServiceProviderForClient(request);
                // The response is built from result.Current, the state after the update, not from
                // the incoming DTO.
                var resultDTO = serviceProviderMapper.Map(result.Current);

                auditing.RecordUpdateSuccess(result);

                return this.Ok(resultDTO);
            }
            catch (NoSuchSamlServiceProviderException)
            {
                auditing.RecordUpdateFailed(clientId);
                return NotFound(string.Empty);
            }
        }

        /// <summary>
        /// Set the encryption certificate of this service provider.
        /// This will add a new certificate or update/replace an existing one. 
        /// In either case, the new certificate will be the active one.
        /// </summary>
        /// <param name="clientId">The client to perform the update on.</param>
        /// <param name="certificate">The Certificate to set for the client.</param>
        /// <returns></returns>
        [HttpPut("/Clients/{clientId}/saml/certificates/encryption")]
        [Produces("application/json")]
        [Consumes("application/x-x509-ca-cert", "application/x-x509-ca-cert-base64")]
        [ProducesResponseType(typeof(CertificateDescriptionDTO), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ObjectResult> SetEncryptionCertificate(string clientId, [FromBody] X509Certificate2? certificate)
        {
            // A body that did not bind to a certificate is rejected before authorization, so this
            // failure is audited even for callers without update permission.
            if (certificate is null)
            {
                auditing.RecordSetEncryptionCertificateFailed(clientId);

                return BadRequest("Invalid Certificate");
            }

            try
            {
                var authorization = await authorizationHandler.CanUpdate(new DuendeClient());
                if (!authorization.IsAuthorized)
                {
                    auditing.RecordUnauthorisedFailure(clientId, string.Empty);
                    return Unauthorized(authorization.FailureAdvice);
                }

                var result = await this.configurationService.SetEncryptionCertificate(clientId, certificate);
                // The response describes the certificate from the request body, not a value read
                // back from the store.
                var resultDTO = serviceProviderMapper.Map(certificate);

                // A null From means there was no previous encryption certificate, so this is
                // audited as a set; otherwise it is audited as a replacement.
                if (result.From is null)
                {
                    auditing.RecordSetEncryptionCertificateSuccess(result);
                }
                else
                {
                    auditing.RecordReplaceEncryptionCertificateSuccess(result);
                }

                return Ok(resultDTO);
            }
            catch (NoSuchSamlServiceProviderException)
            {
                auditing.RecordSetEncryptionCertificateFailed(clientId);
                return NotFound(string.Empty);
            }
        }

        /// <summary>
        /// Remove any encryption certificate from this identity provider.
        /// </summary>
        /// <param name="clientId">The client to perform the update on.</param>
        /// <returns></returns>
        [HttpDelete("/Clients/{clientId}/saml/certificates/encryption")]
        [Produces("application/json")]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<IActionResult> RemoveEncryptionCertificate(string clientId)
        {
            // Authorization sits outside the try, so only the service call's
            // NoSuchSamlServiceProviderException is turned into 404.
            var authorization = await authorizationHandler.CanUpdate(new DuendeClient());
            if (!authorization.IsAuthorized)
            {
                auditing.RecordUnauthorisedFailure(clientId, string.Empty);
                return Unauthorized(authorization.FailureAdvice);
            }

            try
            {
                var result = await this.configurationService.RemoveEncryptionCertificate(clientId);

                auditing.RecordRemoveEncryptionCertificateSuccess(result);

                return NoContent();
            }
            catch (NoSuchSamlServiceProviderException)
            {
                auditing.RecordRemoveEncryptionCertificateFailed(clientId);
                return NotFound(string.Empty);
            }
        }

        /// <summary>
        /// Add a new signing certificate to this identity provider. 
        /// The new certificate will be the active signing certificate. 
        /// Any existing certificate will be marked as for roll over and should again be used 
        /// by relying parties until whenever they pick up the new details from the metadata endpoint.
        /// </summary>
        /// <param name="clientId">The client to perform the update on.</param>
        /// <param name="certificate"></param>
        [HttpPost("/Clients/{clientId}/saml/certificates/signing")]
        [Produces("application/json")]
        [Consumes("application/x-x509-ca-cert", "application/x-x509-ca-cert-base64")]
        [ProducesResponseType(typeof(CertificateDescriptionDTO), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ObjectResult> AddSigningCertificate(string clientId, [FromBody] X509Certificate2? certificate)
        {
            // As with the encryption certificate, a missing body gives 400 before any permission
            // check.
            if (certificate is null)
            {
                auditing.RecordAddSigningCertificateFailed(clientId);
                return BadRequest("Invalid Certificate");
            }

            var authorization = await authorizationHandler.CanUpdate(new DuendeClient());
            if (!authorization.IsAuthorized)
            {
                auditing.RecordUnauthorisedFailure(clientId, string.Empty);
                return Unauthorized(authorization.FailureAdvice);
            }

            try
            {
                // Adding a certificate the provider already has throws
                // DuplicateCertificateException, which becomes 409 Conflict; both 409 and 404 are
                // audited as add failures.
                var result = await this.configurationService.AddSigningCertificate(clientId, certificate);
                var resultDTO = serviceProviderMapper.Map(certificate);

                auditing.RecordAddSigningCertificateSuccess(result);
                return Ok(resultDTO);
            }
            catch (DuplicateCertificateException)
            {
                auditing.RecordAddSigningCertificateFailed(clientId);
                return Conflict(string.Empty);
            }
            catch (NoSuchSamlServiceProviderException)
            {
                auditing.RecordAddSigningCertificateFailed(clientId);
                return NotFound(string.Empty);
            }
        }

        /// <summary>
        /// Remove any signing certificate from this signing provider. 
        /// This may fail if this is the last signing certificate.
        /// </summary>
        /// <param name="clientId">The client to perform the update on.</param>
        /// <param name="thumbprint">parth of url</param>
        /// <returns></returns>
        [HttpDelete("/Clients/{clientId}/saml/certificates/signing/{thumbprint}")]
        [Produces("application/json")]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<IActionResult> RemoveSigningCertificate(string clientId, string thumbprint)
        {
            var authorization = await authorizationHandler.CanUpdate(new DuendeClient());
            if (!authorization.IsAuthorized)
            {
                auditing.RecordUnauthorisedFailure(clientId, string.Empty);
                return Unauthorized(authorization.FailureAdvice);
            }

            try
            {
                // Whether removing the last signing certificate is refused is up to the service;
                // only a missing provider is caught here and mapped to 404.
                var result = await this.configurationService.RemoveSigningCertificate(clientId, thumbprint);

                auditing.RecordRemoveSigningCertificateSuccess(result);

                return NoContent();
            }
            catch (NoSuchSamlServiceProviderException)
            {
                auditing.RecordRemoveSigningCertificateFailed(clientId);
                // Unlike the other actions this NotFound has no body, so the return type is
                // IActionResult rather than ObjectResult.
                return NotFound();
            }
        }
    }
}

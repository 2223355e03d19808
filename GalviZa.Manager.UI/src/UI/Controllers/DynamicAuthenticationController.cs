/*
 * Exposes HTTP routes for managing dynamic identity providers keyed by scheme, SAML
 * service-provider certificate upload and removal, and two lookup helpers for OIDC discovery
 * documents and SAML metadata addresses. Every action awaits the matching method on the injected
 * internal controller and returns its result unchanged, so status codes, validation and
 * persistence all come from there. This class only fixes routes, parameter binding and the
 * declared response metadata. The class-level DynamicAuthEnabled attribute covers all routes, and
 * each route with a scheme segment also carries RouteParamDecode for it.
 */
using AdminUI.Features.DynamicAuthentication;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Models;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using GalviZa.Manager.Models.SAML;
using GalviZa.Manager.UI.Attributes;
using GalviZa.Manager.UI.Controllers.Internal;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace GalviZa.Manager.UI.Controllers
{
    /// <summary>
    /// API Controller for Dynamic Identity Provider
    /// </summary>
    [AdminUI.Features.DynamicAuthentication.DynamicAuthEnabled]
    [Route("[controller]")]
    public class DynamicAuthenticationController : ControllerBase
    {
        /// <summary>
        /// The only dependency; all behaviour behind these routes lives in this object.
        /// </summary>
        private readonly IDynamicAuthenticationInternalController internalController;

        /// <summary>
        /// Constructor.
        /// </summary>
        public DynamicAuthenticationController(IDynamicAuthenticationInternalController internalController)
        {
            // Null is rejected here so no action needs its own check.
            this.internalController = internalController ?? throw new ArgumentNullException(nameof(internalController));
        }


        /// <summary>
        /// Validates whether the underlying storage can support dynamic authentication
        /// </summary>
        [HttpGet("validate")]
        [ProducesResponseType(typeof(DynamicAuthenticationDto), 200)]
        [Produces("application/json")]
        public async Task<IActionResult> Validate()
        {
            // The literal "validate" segment outranks the "{scheme}" template in attribute
            // routing, so a GET to validate reaches this action rather than GetByScheme.
            return await internalController.Validate();
        }

        /// <summary>
        /// Returns a paged list of Dynamic Identity Providers
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(PagedResult<DynamicAuthenticationDto>), 200)]
        [Produces("application/json")]
        public async Task<IActionResult> Get([FromQuery] int page = 1, [FromQuery] int pageSize = 25, [FromQuery] string scheme = null, [FromQuery] string filters = null)
        {
            // Query values are passed on as bound: page 1 and pageSize 25 when omitted, scheme and
            // filters null. No range checking happens in this class.
            return await internalController.Get(page, pageSize, scheme, filters);
        }

        /// <summary>
        /// Returns the specified Dynamic Identity Provider as DTO
        /// </summary>
        /// <param name="scheme">Scheme of entity to retrieve</param>
        [HttpGet("{scheme}")]
        [ProducesResponseType(typeof(DynamicAuthenticationDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [Produces("application/json")]
        [RouteParamDecode("scheme", 2)]
        public async Task<IActionResult> GetByScheme([FromRoute] string scheme)
        {
            // The scheme reaches here after the route decoding attribute has run on it.
            return await internalController.GetByScheme(scheme);
        }

        /// <summary>
        /// Creates a Dynamic Identity Provider
        /// </summary>
        /// <returns>OK with location header containing the provider</returns>
        [HttpPost]
        [ProducesResponseType(201)]
        [ProducesResponseType(400)]
        [Produces("application/json")]
        public async Task<IActionResult> Create([FromBody] DynamicAuthenticationDto dynamicAuthentication)
        {
            // Metadata declares 201 for success, but the returned result alone decides the actual
            // status.
            return await internalController.Create(dynamicAuthentication);
        }

        /// <summary>
        /// Updates a Dynamic Identity Provider
        /// </summary>
        /// <returns>OK</returns>
        [HttpPut("{scheme}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [Produces("application/json")]
        [RouteParamDecode("scheme", 2)]
        public async Task<IActionResult> Update([FromRoute] string scheme, [FromBody] DynamicAuthenticationDto dynamicAuthentication)
        {
            // Both the route scheme and the body are forwarded, so any mismatch between them is
            // left for the internal controller to handle.
            return await internalController.Update(scheme, dynamicAuthentication);
        }

        /// <summary>
        /// Deletes a Dynamic Identity Provider
        /// </summary>
        /// <returns>OK</returns>
        [HttpDelete("{scheme}")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [Produces("application/json")]
        [RouteParamDecode("scheme", 2)]
        public async Task<IActionResult> Delete([FromRoute] string scheme)
        {
            return await internalController.Delete(scheme);
        }

        /// <summary>
        /// The extra literal segments keep these certificate routes apart from the plain "{scheme}"
        /// PUT and DELETE routes.
        /// </summary>
        [HttpPut("{scheme}/saml/sp/signing-certificate")]
        [ProducesResponseType(typeof(CertificateDescriptionDTO), 200)]
        [ProducesResponseType(400)]
        [Produces("application/json")]
        [RouteParamDecode("scheme", 2)]
        public async Task<IActionResult> ReplaceSpSigningCertificate([FromRoute] string scheme, [FromBody] CertificateUploadDto certificateUploadDto)
        {
            return await internalController.ReplaceSpSigningCertificate(scheme, certificateUploadDto);
        }

        [HttpPut("{scheme}/saml/sp/encryption-certificate")]
        [ProducesResponseType(typeof(CertificateDescriptionDTO), 200)]
        [ProducesResponseType(400)]
        [Produces("application/json")]
        [RouteParamDecode("scheme", 2)]
        public async Task<IActionResult> ReplaceSpEncryptionCertificate([FromRoute] string scheme, [FromBody] CertificateUploadDto certificateUploadDto)
        {
            // Same shape as the signing-certificate upload, but targeting the encryption
            // certificate.
            return await internalController.ReplaceSpEncryptionCertificate(scheme, certificateUploadDto);
        }

        [HttpDelete("{scheme}/saml/sp/signing-certificate")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [Produces("application/json")]
        [RouteParamDecode("scheme", 2)]
        public async Task<IActionResult> RemoveSpSigningCertificate([FromRoute] string scheme)
        {
            // Removal takes only the scheme; no body is bound.
            return await internalController.RemoveSpSigningCertificate(scheme);
        }

        [HttpDelete("{scheme}/saml/sp/encryption-certificate")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [Produces("application/json")]
        [RouteParamDecode("scheme", 2)]
        public async Task<IActionResult> RemoveSpEncryptionCertificate([FromRoute] string scheme)
        {
            return await internalController.RemoveSpEncryptionCertificate(scheme);
        }

        /// <summary>
        /// As with "validate", the literal "DiscDoc" segment wins over "{scheme}" for GET requests.
        /// </summary>
        [HttpGet("DiscDoc")]
        [ProducesResponseType(typeof(DiscoveryDocument), 200)]
        [ProducesResponseType(204)]
        [Produces("application/json")]
        public async Task<IActionResult> GetDiscDoc([FromQuery] string authority)
        {
            // Metadata lists 204 beside 200 for this lookup, with no body type for 204.
            return await internalController.GetDiscDoc(authority);
        }

        /// <summary>
        /// The metadata address arrives as a query-string value and is passed through unchanged.
        /// Responses are declared only as 204 or 406, with no body type.
        /// </summary>
        [HttpGet("SAML/ValidateMetadataAddr")]
        [ProducesResponseType(204)]
        [ProducesResponseType(406)]
        public async Task<IActionResult> ValidateMetadataAddr([FromQuery] string metadataUrl)
        {
            return await internalController.ValidateMetadataAddr(metadataUrl);
        }
    }
}

/*
 * Parses the decoded SAML text as a response and accepts it only when its status is success, its
 * type is Response, and it has an ID and an issuer. Its Destination must also match this service
 * provider's assertion consumer endpoint for the current HTTP request. On success the parsed
 * Saml2Response becomes message.Message, which the identity provider, decryption and assertion
 * validators require.
 */
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Validation.Interfaces;
using IdentityServer4.Saml.Validation.Models;
using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Validation.Validators
{
    internal class Saml2AuthenticationResponseValidator : ValidatorDecorator
    {
        /// <summary>
        /// Supplies the current HttpContext, which the endpoint lookup needs to build the expected
        /// Destination.
        /// </summary>
        private readonly IHttpContextAccessor contextAccessor;

        private readonly SamlSpOptions options;

        public Saml2AuthenticationResponseValidator(
            IHttpContextAccessor contextAccessor,
            SamlSpOptions options,
            IValidator validator)
            : base(validator)
        {
            this.contextAccessor = contextAccessor ?? throw new ArgumentNullException(nameof(contextAccessor));
            this.options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public override async Task<SamlValidationResult> Validate()
        {
            var result = await base.Validate();
            if (result.IsError)
            {
                return result;
            }

            var message = result.ValidatedMessage;

            Saml2Response response;
            try
            {
                response = new Saml2Response(message.DecodedRawSamlMessage);
            }
            catch (Exception exception)
            {
                return Invalid(message, "Invalid SAML Request", exception.Message);
            }

            // Status must equal the success status URI exactly. Any other status, such as a
            // requester or responder error, is rejected before the rest of the response is
            // checked.
            if (string.IsNullOrWhiteSpace(response.Status) || response.Status != "urn:oasis:names:tc:SAML:2.0:status:Success")
            {
                return Invalid(message, "Invalid SAML Request", "SAMLResponse Status is not success");
            }

            if (response.Type != "Response")
            {
                return Invalid(message, "Invalid SAML Request", "Invalid response type");
            }

            if (string.IsNullOrWhiteSpace(response.Id?.Value))
            {
                return Invalid(message, "Invalid SAML Request", "Missing SAMLResponse ID");
            }

            if (response.Destination == null)
            {
                return Invalid(message, "Invalid SAML Request", "Missing SAMLResponse Destination");
            }

            // Compared as exact strings on OriginalString, so a difference such as a trailing
            // slash or letter case causes a mismatch.
            if (response.Destination.OriginalString != options.GetSamlSpAcsEndpoint(contextAccessor.HttpContext))
            {
                return Invalid(message, "Invalid SAML Request", "Invalid SAMLResponse Destination");
            }

            if (string.IsNullOrWhiteSpace(response.Issuer?.Id))
            {
                return Invalid(message, "Invalid SAML Request", "SAMLResponse is missing issuer");
            }

            message.Message = response;

            return new SamlValidationResult(message);
        }
    }
}

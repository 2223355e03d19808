/*
 * Parses the decoded SAML text as an authentication request and stores it as message.Message once
 * its type, ID, protocol binding and issuer check out. It depends on DecodedRawSamlMessage having
 * been filled earlier in the chain.
 */
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Validation.Interfaces;
using IdentityServer4.Saml.Validation.Models;
using System;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Validation.Validators
{
    internal class Saml2AuthenticationRequestValidator : ValidatorDecorator
    {
        public Saml2AuthenticationRequestValidator(IValidator validator)
            : base(validator)
        {
        }

        public override async Task<SamlValidationResult> Validate()
        {
            var result = await base.Validate();
            if (result.IsError)
            {
                return result;
            }

            var message = result.ValidatedMessage;

            Saml2Request request;
            try
            {
                // Any parse failure becomes an invalid result carrying the exception message.
                request = new Saml2Request(message.DecodedRawSamlMessage);
            }
            catch (Exception exception)
            {
                return Invalid(message, "Invalid SAML Request", exception.Message);
            }

            if (request.Type != "AuthnRequest")
            {
                return Invalid(message, "Invalid SAML Request", "Invalid request type");
            }

            if (string.IsNullOrWhiteSpace(request.Id?.Value))
            {
                return Invalid(message, "Invalid SAML Request", "Missing SAMLRequest ID");
            }

            // An absent ProtocolBinding is accepted; when present, it must name the HTTP-POST
            // binding exactly.
            if (request.ProtocolBinding != null && request.ProtocolBinding != "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST")
            {
                return Invalid(message, "Invalid SAML Request", "Unsupported protocol binding requested");
            }

            if (string.IsNullOrWhiteSpace(request.Issuer?.Id))
            {
                return Invalid(message, "Invalid SAML Request", "SAMLRequest is missing issuer");
            }

            // Replaced only after all checks pass, so later validators see a typed request.
            message.Message = request;

            return new SamlValidationResult(message);
        }
    }
}

/*
 * Validates a SAML LogoutResponse as one step in a decorator chain. It runs the wrapped validator
 * first, parses the decoded message into a Saml2Response, then checks status, type, ID,
 * destination and issuer in that order. The first failed check returns an error result carrying
 * the message; on success the parsed response is stored on the message.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Validation.Interfaces;
using IdentityServer4.Saml.Validation.Models;
using Microsoft.AspNetCore.Http;

namespace IdentityServer4.Saml.Validation.Validators
{
    class Saml2LogoutResponseValidator : ValidatorDecorator
    {
        /// <summary>
        /// Statuses accepted as a successful logout; any other status, or a missing one, rejects
        /// the response, and matching is exact and case-sensitive.
        /// </summary>
        private static readonly ReadOnlyCollection<string> SuccessStatuses = new ReadOnlyCollection<string>(new List<string>()
        {
            "urn:oasis:names:tc:SAML:2.0:status:Success",
            "urn:oasis:names:tc:SAML:2.0:status:PartialLogout",
            "urn:oasis:names:tc:SAML:2.0:logout:global-timeout",
            "urn:oasis:names:tc:SAML:2.0:logout:sp-timeout",
        });
        
        private readonly SamlOptions options;
        private readonly IHttpContextAccessor httpContextAccessor;

        public Saml2LogoutResponseValidator(SamlOptions options, IHttpContextAccessor httpContextAccessor, IValidator validator) : base(validator)
        {
            this.options = options ?? throw new ArgumentNullException(nameof(options));
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        }
        public override async Task<SamlValidationResult> Validate()
        {
            // The wrapped validator runs first so that DecodedRawSamlMessage is filled before
            // parsing; any error it reports is passed back unchanged.
            var validationResult = await base.Validate();
            if (validationResult.IsError)
            {
                return validationResult;
            }

            var message = validationResult.ValidatedMessage;

            Saml2Response samlResponse;
            
            // A parse failure becomes an error result with the exception text as its description,
            // so the exception does not propagate.
            try
            {
                samlResponse = new Saml2Response(message.DecodedRawSamlMessage);
            }
            catch (Exception ex)
            {
                return Invalid(message, "Invalid SAML Request", ex.Message);
            }

            if (String.IsNullOrWhiteSpace(samlResponse.Status) || !SuccessStatuses.Contains(samlResponse.Status))
            {
                return Invalid(message, "Invalid SAML Request","LogoutResponse Status is not success");
            }

            if (samlResponse.Type != "LogoutResponse")
            {
                return Invalid(message, "Invalid SAML Request","Invalid request type");
            }
            
            if (String.IsNullOrWhiteSpace(samlResponse.Id?.Value))
            {
                return Invalid(message, "Invalid SAML Request","Missing SAMLRequest ID");
            }

            if (samlResponse.Destination == null)
            {
                return Invalid(message, "Invalid SAML Request","Missing SAMLResponse Destination");
            }

            // The Destination must equal the SLO endpoint computed for the current HTTP context
            // exactly as written, so a change of case or an extra trailing slash fails.
            if (samlResponse.Destination.OriginalString != options.GetSamlSloEndpoint(httpContextAccessor.HttpContext))
            {
                return Invalid(message, "Invalid SAML Request","Invalid SAMLResponse Destination");
            }

            if (String.IsNullOrWhiteSpace(samlResponse.Issuer?.Id))
            {
                return Invalid(message, "Invalid SAML Request","SAMLResponse is missing issuer");
            }

            // The parsed response is attached only after every check passes, so decorators
            // wrapping this one can read it without parsing again.
            message.Message = samlResponse;
            
            return new SamlValidationResult(message);
        }
    }
}

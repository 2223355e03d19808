/*
 * Parses a LogoutResponse from the decoded raw message and accepts it only when its status code is
 * in a fixed set of outcomes treated as success. HTTP-Artifact messages are unwrapped first, and
 * the inner response XML replaces DecodedRawSamlMessage. The checks run in the order status, type,
 * ID, issuer, and the first failure returns an invalid result. On success the parsed response
 * becomes Message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation.Validators
{
    /// <summary>
    /// Decorates a <see cref="_validator">validator</see> and validates a <see cref="SamlResponse"/>
    /// </summary>
    internal class SamlLogoutResponseValidator : ValidatorDecorator
    {
        /// <summary>
        /// Besides plain Success, partial logout and the two logout timeout codes are accepted, so
        /// a logout that only partly completed still passes. Matching is exact and case-sensitive.
        /// </summary>
        private static readonly ReadOnlyCollection<string> SuccessStatuses = new(new List<string>
        {
            "urn:oasis:names:tc:SAML:2.0:status:Success",
            "urn:oasis:names:tc:SAML:2.0:status:PartialLogout",
            "urn:oasis:names:tc:SAML:2.0:logout:global-timeout",
            "urn:oasis:names:tc:SAML:2.0:logout:sp-timeout"
        });

        /// <summary>
        /// Construct a SamlLogoutResponseValidator
        /// </summary>
        /// <param name="validator">The inner validator to call</param>
        public SamlLogoutResponseValidator(IValidator validator) : base(validator)
        {
        }

        /// <inheritdoc />
        public override async Task<SamlValidationResult> Validate()
        {
            SamlValidationResult result = await base.Validate();
            if (result.IsError)
            {
                return result;
            }

            ValidatedSamlMessage message = result.ValidatedMessage!;

            SamlResponse response;
            try
            {
                if (message.BindingType == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact")
                {
                    var wrapper = new SamlArtifactResponseWrapper(message.DecodedRawSamlMessage!);
                    message.DecodedRawSamlMessage = wrapper.ResponseXml;
                    response = wrapper;
                }
                else
                {
                    response = new SamlResponse(message.DecodedRawSamlMessage!);
                }
            }
            catch (Exception exception)
            {
                return Invalid(message, "Invalid SAML Response", exception.Message);
            }

            // A response with no Status at all is rejected before the code lookup.
            if (response.Status == null)
            {
                return Invalid(message, "Invalid SAML Response", "SAMLResponse Response is missing status");
            }

            if (response.Status != null && !SuccessStatuses.Contains(response.Status?.Code))
            {
                return Invalid(message, "Invalid SAML Response", $"SAMLResponse Status is not success {response.Status}");
            }

            // Type must be exactly 'LogoutResponse', so an authentication Response parsed here is
            // rejected.
            if (response.Type != "LogoutResponse")
            {
                return Invalid(message, "Invalid SAML Response", "Invalid response type");
            }

            if (string.IsNullOrWhiteSpace(response.Id?.Value))
            {
                return Invalid(message, "Invalid SAML Response", "LogoutResponse is missing ID");
            }

            if (string.IsNullOrWhiteSpace(response.Issuer?.Id))
            {
                return Invalid(message, "Invalid SAML Response", "LogoutResponse is missing issuer");
            }

            message.Message = response;

            return new SamlValidationResult(message);
        }
    }
}

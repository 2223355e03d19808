/*
 * Turns the decoded raw message into a SamlResponse and requires a successful authentication
 * Response that has an ID and an issuer. For the HTTP-Artifact binding, the decoded text is an
 * artifact response wrapper. Its inner response XML is written back to DecodedRawSamlMessage, so
 * steps that run after this one see the inner response rather than the wrapper. Parse failures
 * become invalid results.
 */
using System;
using System.Threading.Tasks;

using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation.Validators
{
    /// <summary>
    /// Decorates a <see cref="_validator">validator</see> and validates a <see cref="SamlResponse"/>
    /// </summary>
    internal class SamlAuthenticationResponseValidator : ValidatorDecorator
    {
        /// <summary>
        /// Construct a SamlAuthenticationResponseValidator
        /// </summary>
        /// <param name="validator">The inner validator to call</param>
        public SamlAuthenticationResponseValidator(IValidator validator) : base(validator)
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
                    // The wrapper is itself a SamlResponse, so it is checked and stored as Message
                    // just like a directly parsed response.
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

            // Unlike the artifact response check, Status is mandatory here and only the Success
            // code passes.
            if (response.Status == null)
            {
                return Invalid(message, "Invalid SAML Response", "SAMLResponse Response is missing status");
            }

            if (response.Status.Code != "urn:oasis:names:tc:SAML:2.0:status:Success")
            {
                return Invalid(message, "Invalid SAML Response", $"SAMLResponse Status is not success: {response.Status}");
            }

            // Type must be exactly 'Response', so a LogoutResponse is rejected here;
            // SamlLogoutResponseValidator accepts that type instead.
            if (response.Type != "Response")
            {
                return Invalid(message, "Invalid SAML Response", "Invalid response type");
            }

            if (string.IsNullOrWhiteSpace(response.Id?.Value))
            {
                return Invalid(message, "Invalid SAML Response", "SAMLResponse is missing ID");
            }

            if (string.IsNullOrWhiteSpace(response.Issuer?.Id))
            {
                return Invalid(message, "Invalid SAML Response", "SAMLResponse is missing issuer");
            }

            message.Message = response;

            return new SamlValidationResult(message);
        }
    }
}

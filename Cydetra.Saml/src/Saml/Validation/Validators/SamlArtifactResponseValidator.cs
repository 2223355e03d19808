/*
 * Parses an ArtifactResponse from the raw XML and checks that it answers the ArtifactResolve this
 * instance was built for. After the inner chain succeeds, it parses RawSamlMessage. It then checks
 * binding, message type, status, the presence of the inner SAML message, ID and issuer, and
 * finally that InResponseTo equals the expected request ID. The first failed check ends
 * validation, and on success the parsed response becomes the message's Message.
 */
using System;
using System.Threading.Tasks;

using Microsoft.IdentityModel.Tokens.Saml2;

using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation.Validators
{
    /// <summary>
    /// Decorates a <see cref="_validator">validator</see> and validates a <see cref="SamlArtifactResponse"/>
    /// </summary>
    internal class SamlArtifactResponseValidator : ValidatorDecorator
    {
        /// <summary>
        /// ID of the ArtifactResolve that was sent; a response whose InResponseTo differs is
        /// rejected.
        /// </summary>
        private readonly Saml2Id expectedArtifactRequestId;

        /// <summary>
        /// Construct a SamlArtifactResponseValidator
        /// </summary>
        /// <param name="artifactRequestId">The expected InResponseTo value</param>
        /// <param name="validator">The inner validator to call</param>
        public SamlArtifactResponseValidator(Saml2Id artifactRequestId, IValidator validator) : base(validator)
        {
            expectedArtifactRequestId = artifactRequestId ?? throw new ArgumentNullException(nameof(artifactRequestId));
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

            SamlArtifactResponse artifactResponse;
            try
            {
                artifactResponse = CreateArtifactResponse(message.RawSamlMessage!);
            }
            catch (Exception exception)
            {
                return Invalid(message, "Invalid SAML Request", exception.Message);
            }

            if (message.BindingType != "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact")
            {
                return Invalid(message, "Invalid Saml Artifact Response", "Invalid Binding Type");
            }

            if (artifactResponse.Type != "ArtifactResponse")
            {
                return Invalid(message, "Invalid Saml Artifact Response", "Invalid request type");
            }

            // A missing Status is tolerated here; only a present non-Success code fails, and that
            // status is included in the description.
            if (artifactResponse.Status != null && artifactResponse.Status.Code != "urn:oasis:names:tc:SAML:2.0:status:Success")
            {
                return Invalid(message, "Invalid Saml Artifact Response", $"SAML Status code not success {artifactResponse.Status}");
            }

            // The wrapped SAML message is required; an ArtifactResponse with an empty body is
            // rejected.
            if (string.IsNullOrWhiteSpace(artifactResponse.SamlMessageXml))
            {
                return Invalid(message, "Invalid Saml Artifact Response", "ArtifactResponse is missing inner SAML message");
            }

            if (string.IsNullOrWhiteSpace(artifactResponse.Id?.Value))
            {
                return Invalid(message, "Invalid Saml Artifact Response", "SAMLRequest is missing ID");
            }

            if (string.IsNullOrWhiteSpace(artifactResponse.Issuer?.Id))
            {
                return Invalid(message, "Invalid Saml Artifact Response", "SAMLRequest is missing issuer");
            }

            // Values are compared as ordinal, case-sensitive strings. The four-argument Invalid
            // adds a log description with both IDs, for example Received 'a1', Expected 'b2'.
            if (artifactResponse.InResponseTo.Value != expectedArtifactRequestId.Value)
            {
                return Invalid(message, "Invalid Saml Artifact Response", "Unexpected SAML Artifact Response",
                    $"Received message InResponseTo: '{artifactResponse.InResponseTo.Value}'. Expected: '{expectedArtifactRequestId.Value}'");
            }

            message.Message = artifactResponse;

            return new SamlValidationResult(message);
        }

        /// <summary>
        /// Virtual so that a subclass can replace parsing; any exception it throws becomes an
        /// invalid result in Validate.
        /// </summary>
        protected virtual SamlArtifactResponse CreateArtifactResponse(string xml)
        {
            return new SamlArtifactResponse(xml);
        }
    }
}

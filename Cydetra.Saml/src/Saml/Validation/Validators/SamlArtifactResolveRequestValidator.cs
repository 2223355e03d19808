/*
 * Parses the raw XML of an incoming ArtifactResolve into a SamlArtifactResolutionRequest and
 * checks its binding, type and required fields. It expects an inner validator, such as
 * SamlSoapValidator, to have filled RawSamlMessage. On success the parsed request replaces Message
 * so that outer decorators can read it. Any exception while parsing becomes an invalid result
 * instead of propagating.
 */
using System;
using System.Threading.Tasks;

using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation.Validators
{
    /// <summary>
    /// Decorates a <see cref="_validator">validator</see> and validates a <see cref="SamlArtifactResolutionRequest"/>
    /// </summary>
    internal class SamlArtifactResolveRequestValidator : ValidatorDecorator
    {
        /// <summary>
        /// Construct a SamlArtifactResolveRequestValidator
        /// </summary>
        /// <param name="validator">The inner validator to call</param>
        public SamlArtifactResolveRequestValidator(IValidator validator) : base(validator)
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

            SamlArtifactResolutionRequest artifactRequest;
            try
            {
                // Parsing runs before the binding check, so malformed XML is reported with the
                // parser's exception text even when the binding is also wrong.
                artifactRequest = CreateArtifactResolveRequest(message.RawSamlMessage!);
            }
            catch (Exception exception)
            {
                return Invalid(message, "Invalid SAML ArtifactResolve Request", exception.Message);
            }

            // Only the HTTP-Artifact binding passes; SamlSoapValidator sets exactly this value.
            if (message.BindingType != "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact")
            {
                return Invalid(message, "Invalid SAML ArtifactResolve Request", "Invalid Binding Type");
            }

            if (artifactRequest.Type != "ArtifactResolve")
            {
                return Invalid(message, "Invalid SAML ArtifactResolve Request", "Invalid request type");
            }

            if (string.IsNullOrWhiteSpace(artifactRequest.Id?.Value))
            {
                return Invalid(message, "Invalid SAML ArtifactResolve Request", "ArtifactResolve is missing ID");
            }

            if (string.IsNullOrWhiteSpace(artifactRequest.Issuer?.Id))
            {
                return Invalid(message, "Invalid SAML ArtifactResolve Request", "ArtifactResolve is missing issuer");
            }

            // Whitespace-only artifact values count as missing, just like the ID and issuer.
            if (string.IsNullOrWhiteSpace(artifactRequest.Artifact))
            {
                return Invalid(message, "Invalid SAML ArtifactResolve Request", "ArtifactResolve is missing artifact");
            }

            message.Message = artifactRequest;

            return new SamlValidationResult(message);
        }

        /// <summary>
        /// Virtual so that a subclass can supply its own parsing; any exception it throws is caught
        /// in Validate.
        /// </summary>
        protected virtual SamlArtifactResolutionRequest CreateArtifactResolveRequest(string xml)
        {
            return new SamlArtifactResolutionRequest(xml);
        }
    }
}

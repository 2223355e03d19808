/*
 * Verifies the XML signature embedded inside an ArtifactResolve or ArtifactResponse document
 * against signing certificates from the provider already attached to the message. It runs the
 * inner chain first, so the typed artifact message and its provider must have been set by inner
 * decorators. A non-artifact message, or one with no stored XML, throws ValidatorException instead
 * of producing an invalid result. IsSignatureRequired decides whether an unsigned message is
 * acceptable, letting the service provider override the constructor default per message type. The
 * cryptographic check itself is delegated to ISamlSignatureValidationService.
 */
using System;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Threading.Tasks;
using System.Xml;

using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.Validation.Validators
{
    /// <summary>
    /// Decorates a <see cref="_validator">validator</see> and validates a signature of a SAML artifact message.
    /// This validator is _not_ looking at the any wrapping signature. Instead this validator is validating the
    /// signature within artifact message xml.
    /// </summary>
    internal class SamlArtifactMessageSignatureValidator : ValidatorDecorator
    {
        private readonly ISamlSignatureValidationService _signatureValidationService;
        /// <summary>
        /// Default used when the service provider gives no setting for the message type.
        /// </summary>
        private readonly bool _requireSignature;

        /// <summary>
        /// Construct a SamlArtifactMessageSignatureValidator instance
        /// </summary>
        /// <param name="signatureValidationService">The signature validation service to validate the signature</param>
        /// <param name="requireSignature">Is the signature required on all requests</param>
        /// <param name="validator">The inner validator to call</param>
        public SamlArtifactMessageSignatureValidator(ISamlSignatureValidationService signatureValidationService,
            bool requireSignature, IValidator validator) : base(validator)
        {
            if (validator == null)
            {
                throw new ArgumentNullException(nameof(validator));
            }

            _signatureValidationService = signatureValidationService ??
                                          throw new ArgumentNullException(nameof(signatureValidationService));
            _requireSignature = requireSignature;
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

            string? artifactMessageXml;
            string errorMessage;
            if (message.Message is SamlArtifactResponse artifactResponse)
            {
                artifactMessageXml = artifactResponse.ArtifactResponseXml;
                errorMessage = "Invalid Saml Artifact Response";
            }
            else if (message.Message is SamlArtifactResolutionRequest artifactRequest)
            {
                artifactMessageXml = artifactRequest.ArtifactRequestXml;
                errorMessage = "Invalid SAML ArtifactResolve Request";
            }
            else
            {
                throw new ValidatorException("Invalid Artifact message");
            }

            if (artifactMessageXml == null)
            {
                throw new ValidatorException("Missing Artifact message xml");
            }


            // Only a Signature element that is a direct child of the root and in the XML-DSig
            // namespace is found; a signature nested deeper is not seen here.
            XmlElement? messageXmlElement = artifactMessageXml.CreateFromString().DocumentElement;
            // ReSharper disable once PossibleNullReferenceException
            var signatureNode = messageXmlElement?["Signature", SignedXml.XmlDsigNamespaceUrl];

            var signatureRequired = IsSignatureRequired(message);

            // An unsigned message whose signature is not required is passed on unchanged, with the
            // inner result returned as is.
            if (signatureNode == null && !signatureRequired)
            {
                return result;
            }

            if (signatureNode == null & signatureRequired)
            {
                return Invalid(message, errorMessage, $"SAML message not signed and signature is set to required");
            }

            // Identity provider certificates take precedence. Service provider certificates are
            // used only when there is no identity provider or its SigningCertificates is null, so
            // a non-null but empty identity provider list fails below.
            var verificationCandidates = message.IdentityProvider?.SigningCertificates ??
                                         message.ServiceProvider?.SigningCertificates;
            
            if (verificationCandidates == null || !verificationCandidates.Any())
            {
                return Invalid(message, errorMessage, $"SAML message signed using unknown key");
            }

            // Reached only when a Signature element is present; the whole root element is handed
            // over with every candidate certificate.
            var validationResult = await _signatureValidationService.ValidateXmlSignature(
                messageXmlElement!, verificationCandidates);

            // On failure, the service's Error becomes the error label and its ErrorMessage the
            // description.
            return validationResult.IsValid
                ? new SamlValidationResult(message)
                : Invalid(message, validationResult.Error, validationResult.ErrorMessage!);
        }

        /// <summary>
        /// Example: with requireSignature false and a service provider whose
        /// RequireSignedArtifactResponses is true, an ArtifactResponse must be signed. A null
        /// setting or a missing service provider keeps the constructor value.
        /// </summary>
        internal bool IsSignatureRequired(ValidatedSamlMessage validatedMessage)
        {
            var signatureRequired = _requireSignature;
            if (validatedMessage.Message is SamlArtifactResolutionRequest)
            {
                if (validatedMessage.ServiceProvider?.RequireSignedArtifactResolveRequests.HasValue == true)
                {
                    signatureRequired = validatedMessage.ServiceProvider.RequireSignedArtifactResolveRequests.Value;
                }
            }

            if (validatedMessage.Message is SamlArtifactResponse)
            {
                if (validatedMessage.ServiceProvider?.RequireSignedArtifactResponses.HasValue == true)
                {
                    signatureRequired = validatedMessage.ServiceProvider.RequireSignedArtifactResponses.Value;
                }
            }

            return signatureRequired;
        }
    }
}

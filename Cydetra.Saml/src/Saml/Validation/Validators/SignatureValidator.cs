/*
 * Decorator step that checks the message and assertion signatures once the wrapped validators have
 * succeeded. It decides whether a signature is required: the constructor flag applies, unless an
 * AuthnRequest's service provider sets its own requirement. It picks certificates from the
 * identity or service provider by message type, then verifies the message signature by binding and
 * the assertion signature. A required but absent signature comes back as an invalid result. Any
 * failed verification is logged and thrown as SignatureValidationException, so callers must handle
 * both paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.IdentityModel.Logging;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.Validation.Validators
{
    internal class SignatureValidator : ValidatorDecorator
    {
        private readonly ISamlSignatureValidationService signatureValidationService;
        /// <summary>
        /// Default rule for rejecting unsigned messages. The service provider's setting can
        /// override it for AuthnRequests.
        /// </summary>
        private readonly bool requireSignature;

        public SignatureValidator(
            bool requireSignature,
            ISamlSignatureValidationService signatureValidationService,
            IValidator validator
        )
            : base(validator)
        {
            this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
            this.requireSignature = requireSignature;
        }

        public override async Task<SamlValidationResult> Validate()
        {
            // Earlier validators run first. Their failure is passed back unchanged, and no
            // signature work is done for it.
            var validationResult = await base.Validate();

            if (validationResult.IsError)
            {
                return validationResult;
            }

            var samlMessage = validationResult.ValidatedMessage;
            
            var isMessageSigned = IsMessageSigned(samlMessage);
            var isAssertionSigned = IsAssertionSigned(samlMessage);
            // Copied to a local so the per-service-provider override affects only this call.
            var requireMessageSignature = requireSignature;
            
            // Only an AuthnRequest whose service provider has RequireAuthenticationRequestsSigned
            // set uses that value. For example, a constructor flag of true with a setting of false
            // lets an unsigned AuthnRequest through.
            if (samlMessage.Message is SamlRequest { Type: "AuthnRequest" } && samlMessage.ServiceProvider?.RequireAuthenticationRequestsSigned != null)
            {
                requireMessageSignature = samlMessage.ServiceProvider.RequireAuthenticationRequestsSigned.Value;
            }
            
            // Signatures that are present are always verified below, even when none are required.
            if (!isMessageSigned && !isAssertionSigned && !requireMessageSignature)
            {
                return validationResult;
            }
            
            if (!isMessageSigned && !isAssertionSigned && requireMessageSignature)
            {
                
                // A missing but required signature returns an invalid result instead of throwing.
                return ValidatorDecorator.Invalid(
                    samlMessage,
                    "Invalid SAML Request",
                    "SAML message not signed and signature is set to required"
                );
            }
            
            // The list stays empty when the message is neither a SamlRequest nor a SamlResponse.
            var signingCertificates = new List<X509Certificate2>();

            if (samlMessage.Message is SamlRequest samlRequest)
            {
                // AuthnRequests use the service provider's certificates. Other requests use the
                // identity provider's certificates, falling back to the service provider's when
                // the identity provider or its certificate list is null.
                signingCertificates = samlRequest.Type == "AuthnRequest"
                    ? samlMessage.ServiceProvider.SigningCertificates
                    : samlMessage.IdentityProvider?.SigningCertificates ?? samlMessage.ServiceProvider.SigningCertificates;
            }
            else if (samlMessage.Message is SamlResponse samlResponse)
            {
                // A Response always reads IdentityProvider directly, so a null identity provider
                // throws NullReferenceException here. Other response types use the same fallback
                // as requests.
                signingCertificates = samlResponse.Type == "Response"
                    ? samlMessage.IdentityProvider.SigningCertificates
                    : samlMessage.IdentityProvider?.SigningCertificates ?? samlMessage.ServiceProvider.SigningCertificates;
            }
            
            if (isMessageSigned)
            {
                // There is no default case: IsMessageSigned returns true only for these three
                // bindings.
                switch (samlMessage.BindingType)
                {
                    case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect":
                        validationResult = await VerifyRedirectMessageSignature(
                            samlMessage,
                            signingCertificates
                        );

                        // Any invalid result from verification, including a missing SigAlg or an
                        // empty certificate set, becomes a logged exception with the message
                        // "error: description".
                        if (validationResult?.IsError == true)
                        {
                            throw LogHelper.LogException<SignatureValidationException>(
                                $"{validationResult.Error}: {validationResult.ErrorDescription}"
                            );
                        }

                        break;
                    case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST":
                    case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact":
                        validationResult = await VerifyPostMessageSignature(
                            samlMessage,
                            signingCertificates
                        );

                        if (validationResult?.IsError == true)
                        {
                            throw LogHelper.LogException<SignatureValidationException>(
                                $"{validationResult.Error}: {validationResult.ErrorDescription}"
                            );
                        }

                        break;
                }
            }

            // This runs even after a successful message check, so both signatures must verify when
            // both are present.
            if (isAssertionSigned)
            {
                validationResult = await VerifyAssertionSignature(
                    samlMessage,
                    signingCertificates
                );

                if (validationResult?.IsError == true)
                {
                    throw LogHelper.LogException<SignatureValidationException>(
                        $"{validationResult.Error}: {validationResult.ErrorDescription}"
                    );
                }
            }

            // A fresh success result is returned, because validationResult may hold the last
            // verification result.
            return new SamlValidationResult(samlMessage);
        }

        /// <summary>
        /// Unlike the detection in the new response validator, an unrecognised binding yields false
        /// here instead of throwing. For Redirect the Signature value must be non-blank. For POST
        /// and Artifact the Signature element must be a direct child of the root.
        /// </summary>
        public bool IsMessageSigned(ValidatedSamlMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // http://docs.oasis-open.org/security/saml/v2.0/saml-core-2.0-os.pdf#page=64
            // For the HTTP Redirect binding, the protocol message is signed as described in Section 5.4.4, "RedirectBinding".

            var messageBinding = request.BindingType;

            if (
                messageBinding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect"
                && !string.IsNullOrWhiteSpace(request.Signature)
            )
            {
                return true;
            }

            if (messageBinding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST"
                   || messageBinding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact")
            {
                // Should be present as an XML element for the POST & artifact binding
                var xmlDoc = XmlExtensions.CreateFromString(request.DecodedRawSamlMessage);

                if (
                    xmlDoc.DocumentElement?[
                        "Signature",
                        "http://www.w3.org/2000/09/xmldsig#"
                    ] != null
                )
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsAssertionSigned(ValidatedSamlMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Requests, and responses without a signed parsed assertion, count as unsigned.
            if (request.Message is SamlResponse response)
            {
                if (response.Assertion?.Signature != null)
                {
                    return true;
                }
            }

            return false;
        }

        private async Task<SamlValidationResult?> VerifyRedirectMessageSignature(
            ValidatedSamlMessage request,
            IReadOnlyCollection<X509Certificate2> signingCertificates
        )
        {
            // Each invalid result from this method is turned into a thrown exception by Validate.
            if (string.IsNullOrWhiteSpace(request.SignatureAlgorithm))
            {
                return ValidatorDecorator.Invalid(
                    request,
                    "Invalid SAML Request",
                    "SAML message missing signature algorithm"
                );
            }

            // This is the check that catches the empty certificate list left for messages that are
            // neither requests nor responses.
            if (!signingCertificates.Any())
            {
                return ValidatorDecorator.Invalid(
                    request,
                    "Invalid SAML Request",
                    "SAML message signed using unknown key"
                );
            }

            // Values are kept URL-encoded. For example, "?SAMLRequest=x&SigAlg=y&Signature=z"
            // becomes the signed string "SAMLRequest=x&SigAlg=y". A repeated parameter name makes
            // ToDictionary throw.
            var queryCollection = request
                .RawUrl.Split('?', StringSplitOptions.None)
                .Last()
                .Split('&', StringSplitOptions.None)
                .Select(x => x.Split('=', StringSplitOptions.None))
                .ToDictionary(x => x[0], x => x[1]);

            var key = request.Message switch
            {
                SamlRequest => "SAMLRequest",
                SamlResponse => "SAMLResponse",
                _ => (string?)null
            };

            if (key == null)
            {
                return ValidatorDecorator.Invalid(request, "Unsupported SAML Request", "Invalid message type");
            }

            // RelayState goes between the message and SigAlg when the request has one, and must
            // then appear in the query, or the lookup throws.
            var rawMessage = !string.IsNullOrWhiteSpace(request.RelayState)
                ? string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "{0}={1}&RelayState={2}&SigAlg={3}",
                    key,
                    queryCollection[key],
                    queryCollection["RelayState"],
                    queryCollection["SigAlg"]
                )
                : string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "{0}={1}&SigAlg={2}",
                    key,
                    queryCollection[key],
                    queryCollection["SigAlg"]
                );

            var result = await signatureValidationService.ValidateRedirectBindingSignature(
                rawMessage,
                request.Signature,
                request.SignatureAlgorithm,
                signingCertificates
            );

            // The service's error and message go into the invalid result, so they reach the
            // exception text built in Validate.
            return result.IsValid
                ? new SamlValidationResult(request)
                : ValidatorDecorator.Invalid(request, result.Error, result.ErrorMessage);
        }

        private async Task<SamlValidationResult?> VerifyPostMessageSignature(
            ValidatedSamlMessage request,
            IReadOnlyCollection<X509Certificate2> signingCertificates
        )
        {
            var xml = XmlExtensions.CreateFromString(request.DecodedRawSamlMessage);

            // An empty document cannot be verified, so the method returns an invalid result
            // instead of throwing.
            if (xml.DocumentElement == null)
            {
                return ValidatorDecorator.Invalid(
                    request,
                    "Invalid SAML Request",
                    "Unable to load message signature xml"
                );
            }

            var result =
                await signatureValidationService.ValidateXmlSignature(
                    xml.DocumentElement,
                    signingCertificates
                );

            return result.IsValid
                ? new SamlValidationResult(request)
                : ValidatorDecorator.Invalid(request, result.Error, result.ErrorMessage);
        }

        /// <summary>
        /// Public and self-checking: an empty certificate list throws ArgumentNullException, and a
        /// non-response message throws ValidatorException.
        /// </summary>
        public async Task<SamlValidationResult?> VerifyAssertionSignature(
            ValidatedSamlMessage request,
            IReadOnlyCollection<X509Certificate2> signingCertificates
        )
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (signingCertificates == null || !signingCertificates.Any())
            {
                throw new ArgumentNullException(nameof(signingCertificates));
            }

            var response = request.Message as SamlResponse;

            if (response == null)
            {
                throw new ValidatorException(
                    "Signature validator tried to verify an assertion but the message is not a SAML response"
                );
            }

            XmlElement? xml;

            // For Artifact binding without an encrypted assertion, the assertion is read from the
            // wrapper's full ArtifactResponse XML at ArtifactResponse/Response/Assertion. In every
            // other case it comes from AssertionXml.
            if (
                request.BindingType == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact"
                && response.EncryptedAssertionXml == null
            )
            {
                var artifactResponsewrapper = request.Message as SamlArtifactResponseWrapper;

                if (artifactResponsewrapper == null)
                {
                    throw new ValidatorException(
                        "Signature validator received artifact binding request with missing artifact response XML"
                    );
                }

                var doc = XmlExtensions.CreateFromString(
                    artifactResponsewrapper.ArtifactResponseXml
                );
                // These prefixes exist only for the XPath. Matching is by namespace URI, so the
                // prefixes used in the document do not matter.
                var nsMgr = new XmlNamespaceManager(new NameTable());
                nsMgr.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
                nsMgr.AddNamespace("samlp", "urn:oasis:names:tc:SAML:2.0:protocol");

                xml =
                    (XmlElement?)
                        doc.SelectSingleNode(
                            "/samlp:ArtifactResponse/samlp:Response/saml:Assertion",
                            nsMgr
                        );
            }
            else
            {
                xml = response?.AssertionXml;
            }

            // If the XPath finds no assertion, or AssertionXml is null, the method returns an
            // invalid result, which Validate turns into an exception.
            if (xml == null)
            {
                return ValidatorDecorator.Invalid(
                    request,
                    "Invalid SAML Request",
                    "Unable to load assertion signature xml"
                );
            }

            var result =
                await signatureValidationService.ValidateXmlSignature(
                    xml,
                    signingCertificates
                );

            return result.IsValid
                ? new SamlValidationResult(request)
                : ValidatorDecorator.Invalid(request, result.Error, result.ErrorMessage);
        }
    }
}

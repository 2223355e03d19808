/*
 * Checks the signatures of an incoming SAML response and records each problem as an error on the
 * validation context instead of returning a result. Validate first works out whether the message
 * and its assertion are signed, and requires at least one of the two. It also requires the
 * identity provider to have signing certificates. It then verifies the message signature by the
 * binding's rules: the query string for HTTP-Redirect, or an XML signature for POST and Artifact.
 * After that it verifies the assertion signature, so both checks can add errors to the same
 * context. The injected signature validation service does all the cryptographic work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation.Errors;

namespace Cydetra.Saml.Validation.Validators
{
    /// <summary>
    /// Most verification failures become context errors. Exceptions are kept for wrong message
    /// types, unsupported bindings and XML with no root element.
    /// </summary>
    internal class NewSamlResponseSignatureValidator : ISamlMessageValidator
    {
        private readonly ISamlSignatureValidationService signatureValidationService;


        public NewSamlResponseSignatureValidator(
            ISamlSignatureValidationService signatureValidationService
        )
        {
            // Null is rejected here so the Verify methods can call the service without further
            // checks.
            this.signatureValidationService =
                signatureValidationService
                ?? throw new ArgumentNullException(nameof(signatureValidationService));
        }

        public async Task Validate(ISamlMessageValidationContext validationContext)
        {
            // A non-response message is caller misuse, so it throws instead of adding a validation
            // error.
            if (validationContext.SamlMessage is not SamlResponse )
            {
                throw new ArgumentException("SAML message must be a SAML response", nameof(validationContext.SamlMessage));
            }
            
            // IsMessageSigned throws ArgumentOutOfRangeException for any binding other than
            // Redirect, POST or Artifact, so an unsupported binding fails here before any error is
            // recorded.
            var isMessageSigned = IsMessageSigned(validationContext);
            var isAssertionSigned = IsAssertionSigned(validationContext);
            
            // A response with neither signature always fails. The error carries both flags, which
            // are both false on this path.
            if (!isMessageSigned && !isAssertionSigned)
            {
                var abc = new SamlResponseSignatureRequired(
                    typeof(NewSamlResponseSignatureValidator),
                    validationContext.EntityId,
                    isMessageSigned,
                    isAssertionSigned
                );
                
                validationContext.AddError(abc);
                return;
            }
            
            var signingCertificates = validationContext.IdentityProvider.SigningCertificates;

            // Without certificates no signature can be checked, so an empty collection ends
            // validation with this single error.
            if (!signingCertificates.Any())
            {
                var abc = new SigningCertificateCollectionEmpty(
                    typeof(NewSamlResponseSignatureValidator),
                    validationContext.EntityId
                );

                validationContext.AddError(abc);
                return;
            }

            // The message and assertion checks are independent. When both parts are signed, both
            // run, and a failed message signature does not skip the assertion check, so the
            // context can receive two errors.
            if (isMessageSigned)
            {
                switch (validationContext.BindingType)
                {
                    case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect":
                        await VerifyRedirectMessageSignature(validationContext, signingCertificates);
                        break;
                    case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST":
                    case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact":  
                        await VerifyPostMessageSignature(validationContext, signingCertificates);
                        break;
                    default:
                        // When isMessageSigned is true the binding is one of the three above,
                        // because IsMessageSigned throws for any other, so this default is not
                        // reached.
                        throw new ArgumentOutOfRangeException();
                }
            }

            if (isAssertionSigned)
            {
                await VerifyAssertionSignature(validationContext, signingCertificates);
            }
            
        }

        /// <summary>
        /// For Redirect, "signed" means a non-blank Signature value on the context. For POST and
        /// Artifact, it means the decoded XML's root element has a direct child Signature in the
        /// XML-DSig namespace. The element indexer looks only at immediate children, so a Signature
        /// nested inside the assertion does not count here.
        /// </summary>
        internal bool IsMessageSigned(ISamlMessageValidationContext request)
        {
            // This is a local function so the XML is parsed only for the bindings that carry the
            // signature inside the document.
            bool checkXmlSignature()
            {
                var xmlDoc = XmlExtensions.CreateFromString(request.DecodedRawSamlMessage);

                return xmlDoc.DocumentElement?["Signature", "http://www.w3.org/2000/09/xmldsig#"] != null;
            }


            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            return request.BindingType switch
            {
                "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect" => !string.IsNullOrWhiteSpace(request.Signature),
                "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST" or "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact" => checkXmlSignature(),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        internal bool IsAssertionSigned(ISamlMessageValidationContext request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // A response whose parsed assertion is null, or whose assertion has no Signature,
            // counts as unsigned.
            if (request.SamlMessage is SamlResponse response)
            {
                return response.Assertion?.Signature != null;
            }

            return false;
        }

        private async Task VerifyRedirectMessageSignature(ISamlMessageValidationContext validationContext,
            IReadOnlyCollection<System.Security.Cryptography.X509Certificates.X509Certificate2> signingCertificates)
        {
            // Without a signature algorithm nothing can be verified, so the method records an
            // error and skips the service call.
            if (string.IsNullOrWhiteSpace(validationContext.SignatureAlgorithm))
            {

                SamlMessageValidationError error = new SignatureAlgorithmMissing(  
                    typeof(NewSamlResponseSignatureValidator),
                    validationContext.EntityId);

                validationContext.AddError(error);
                return;
            }

            // Splits the text after the last '?' into name/value pairs and keeps the values still
            // URL-encoded, since nothing decodes them. For example,
            // "...?SAMLResponse=abc&RelayState=xyz&SigAlg=alg&Signature=sig" yields four entries.
            // A repeated parameter name makes ToDictionary throw. A parameter with no '=' makes
            // x[1] throw IndexOutOfRangeException.
            var queryCollection = validationContext.RawUrl.Split('?', StringSplitOptions.None)
                .Last()
                .Split('&', StringSplitOptions.None)
                .Select(x => x.Split('=', StringSplitOptions.None))
                .ToDictionary(x => x[0], x => x[1]);

            // Validate has already checked that the message is a SamlResponse, so here the key is
            // "SAMLResponse".
            var key = validationContext.SamlMessage switch
            {
                SamlRequest => "SAMLRequest",
                SamlResponse => "SAMLResponse",
                _ => throw new ArgumentOutOfRangeException()
            };

            // The signed string is rebuilt from the message, RelayState and SigAlg parameters, in
            // that order, without the Signature parameter. The example above gives
            // "SAMLResponse=abc&RelayState=xyz&SigAlg=alg". RelayState is included only when the
            // context has one, and then it must also be in the query, or the lookup throws
            // KeyNotFoundException.
            var rawMessage = !string.IsNullOrWhiteSpace(validationContext.RelayState)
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

            // The service checks the context's Signature and SignatureAlgorithm against the
            // rebuilt string. A failure only adds SignatureInvalid, without the service's error
            // text.
            var result = await signatureValidationService.ValidateRedirectBindingSignature(
                rawMessage,
                validationContext.Signature,
                validationContext.SignatureAlgorithm,
                signingCertificates
            );

            if (!result.IsValid)
            {
                SamlMessageValidationError error = new SignatureInvalid(
                    typeof(NewSamlResponseSignatureValidator),
                    validationContext.EntityId);

                validationContext.AddError(error);

            }
        }

        private async Task VerifyPostMessageSignature(ISamlMessageValidationContext validationContext,
            IReadOnlyCollection<System.Security.Cryptography.X509Certificates.X509Certificate2> signingCertificates)
        {
            // The whole decoded message is verified, with its root element passed to the service
            // as the signed element.
            var xml = XmlExtensions.CreateFromString(validationContext.DecodedRawSamlMessage);

            if (xml.DocumentElement == null)
            {
                // This case throws instead of adding an error, unlike the other failures in this
                // class.
                throw new XmlException("Could not parse signature XML from decoded message");
            }

            var result =
                await signatureValidationService.ValidateXmlSignature(
                    xml.DocumentElement,
                    signingCertificates);

            if (!result.IsValid)
            {
                SamlMessageValidationError error = new SignatureInvalid(
                    typeof(NewSamlResponseSignatureValidator),
                    validationContext.EntityId);

                validationContext.AddError(error);
            }
        }

        /// <summary>
        /// This method is public and can be called alone, so it repeats the argument checks. An
        /// empty certificate collection throws ArgumentNullException, the same as null.
        /// </summary>
        public async Task VerifyAssertionSignature(ISamlMessageValidationContext validationContext,
            IReadOnlyCollection<System.Security.Cryptography.X509Certificates.X509Certificate2> signingCertificates)
        {
            if (validationContext == null)
            {
                throw new ArgumentNullException(nameof(validationContext));
            }

            if (signingCertificates == null || !signingCertificates.Any())
            {
                throw new ArgumentNullException(nameof(signingCertificates));
            }

            var response = validationContext.SamlMessage as SamlResponse;

            if (response == null)
            {
                throw new ArgumentException(
                    "Signature validator tried to verify an assertion but the message is not a SAML response");
            }

            // The check uses the assertion element kept on the parsed response. Unlike the
            // message-signature errors, the service's error code and message are carried into
            // AssertionSignatureInvalid.
            var result =
                await signatureValidationService.ValidateXmlSignature(
                    response.AssertionXml,
                    signingCertificates
                );

            if (!result.IsValid)
            {
                SamlMessageValidationError error = new AssertionSignatureInvalid(
                    typeof(NewSamlResponseSignatureValidator),
                    validationContext.EntityId,
                    result.Error,
                    result.ErrorMessage);

                validationContext.AddError(error);
            }
        }
    }
}

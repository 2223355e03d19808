/*
 * Checks the signatures on a SAML message after the wrapped validator has parsed it and resolved
 * its service or identity provider. It detects a whole-message signature, as a Redirect Signature
 * parameter or a Signature element under the POST root, and a signed assertion in a response, then
 * applies requireSignature when neither exists. Certificates come from the SP or IdP by message
 * kind, and any failed verification, including a missing algorithm or an empty certificate list,
 * is thrown as SignatureValidationException; only a missing required signature returns an error
 * result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using IdentityServer4.Saml.Exceptions;
using IdentityServer4.Saml.Extensions;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Saml.Services.Models;
using IdentityServer4.Saml.Validation.Interfaces;
using IdentityServer4.Saml.Validation.Models;
using Microsoft.IdentityModel.Logging;

namespace IdentityServer4.Saml.Validation.Validators
{
    class SignatureValidator : ValidatorDecorator
    {
        /// <summary>
        /// When false, an unsigned message passes untouched, but any signature that is present is
        /// still verified.
        /// </summary>
        private readonly bool requireSignature;
        private readonly ISamlSignatureValidationService signatureValidationService;

        public SignatureValidator(bool requireSignature, ISamlSignatureValidationService signatureValidationService, IValidator validator) : base(validator)
        {
            this.requireSignature = requireSignature;
            this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
        }

        public override async Task<SamlValidationResult> Validate()
        {
            var validationResult = await base.Validate();
            if (validationResult.IsError)
            {
                return validationResult;
            }

            var request = validationResult.ValidatedMessage;
            // Both flags are computed up front because a response can carry a signed message, a
            // signed assertion, or both, and each present signature is checked.
            var isRequestSigned = IsMessageSigned(request);
            var isAssertionSigned = IsAssertionSigned(request);

            // If the request is not signed, and signatures aren't required, skip this validator
            if (!isRequestSigned && !isAssertionSigned && !requireSignature)
            {
                return validationResult;
            }

            // If the request is not signed, but needs to be, stop validation
            if (!isRequestSigned && !isAssertionSigned && requireSignature)
            {
                return Invalid(request, "Invalid SAML Request","SAML message not signed and signature is set to required");
            }

            // Starts empty, so a message that is neither a Saml2Request nor a Saml2Response
            // reaches verification with no certificates.
            var signingCertificates = new List<X509Certificate2>();
            if (request.Message is Saml2Request)
            {
                // If its a request then we need to find the certificate used to sign it
                switch (request.Message.Type)
                {
                    // Sign-On Requests come from Service Providers so use the Signing certificates defined on the SP
                    case "AuthnRequest":
                        // ServiceProvider must already be on the message, as
                        // ServiceProviderValidator sets it, or this dereference throws.
                        signingCertificates = request.ServiceProvider.SigningCertificates;
                        break;
                    // Other requests (such as Single-Logout) can come from the Identity Provider OR Service Provider
                    // If the message is from the IdP then the SP will have certificates defined for the IdP, otherwise
                    // the IdP will have certificates defined.
                    default:
                        // A null IdentityProvider falls back to the service provider's
                        // certificates.
                        signingCertificates = request.IdentityProvider?.SigningCertificates ?? request.ServiceProvider.SigningCertificates;
                        break;
                }
            }
            else if (request.Message is Saml2Response)
            {
                // If the response is coming from the IdP then we can use the certificates for the IdP
                switch (request.Message.Type)
                {
                    case "Response":
                        // A full Response uses only the IdP certificates with no fallback, so
                        // IdentityProvider must be set here.
                        signingCertificates = request.IdentityProvider.SigningCertificates;
                        break;
                    default:
                        signingCertificates = request.IdentityProvider?.SigningCertificates ?? request.ServiceProvider.SigningCertificates;
                        break;
                }
            }

            // IsMessageSigned returns true only for the Redirect or POST binding, so exactly one
            // of the two branches below runs.
            if (isRequestSigned)
            {
                // If the message is signed using the REDIRECT binding, verify that signature using the raw message data
                if (request.BindingType == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect")
                {
                    var redirectSignatureValidationResult = await VerifyRedirectMessageSignature(request, signingCertificates);
                    if (redirectSignatureValidationResult?.IsError == true)
                    {
                        // The failure is thrown rather than returned: the caller receives a logged
                        // SignatureValidationException whose text joins error and description with
                        // ': '.
                        throw LogHelper.LogException<SignatureValidationException>(redirectSignatureValidationResult.Error + ": " + redirectSignatureValidationResult.ErrorDescription);
                    }
                }
                // If the message is signed using the POST binding, verify that signature using the XmlElement data
                else if (request.BindingType == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST")
                {
                    var postSignatureValidationResult = await VerifyPostMessageSignature(request, signingCertificates);
                    if (postSignatureValidationResult?.IsError == true)
                    {
                        throw LogHelper.LogException<SignatureValidationException>(postSignatureValidationResult.Error + ": " + postSignatureValidationResult.ErrorDescription);
                    }
                }
            }
            
            // Runs independently of the message check, so a response with both signatures must
            // pass both against the same certificate list.
            if (isAssertionSigned)
            {
                var assertionSignatureValidationResult = await VerifyAssertionSignature(request, signingCertificates);
                if (assertionSignatureValidationResult?.IsError == true)
                {
                    throw LogHelper.LogException<SignatureValidationException>(assertionSignatureValidationResult.Error + ": " + assertionSignatureValidationResult.ErrorDescription);
                }
            }

            return new SamlValidationResult(request);
        }

        private bool IsMessageSigned(ValidatedSamlMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // In the Redirect binding the signature travels outside the XML as its own parameter,
            // so a non-blank Signature value counts as signed.
            if (request.BindingType == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect" && !string.IsNullOrWhiteSpace(request.Signature))
            {
                return true;
            }
            
            if (request.BindingType == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST")
            {
                // For POST only a Signature element in the XML-DSig namespace directly under the
                // root element counts; signatures nested deeper, such as inside an assertion, are
                // not detected here.
                var document = request.DecodedRawSamlMessage.CreateFromString();
                if (document.DocumentElement?["Signature", "http://www.w3.org/2000/09/xmldsig#"] != null)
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

            // Only responses can carry a signed assertion; any other message yields false.
            if (request.Message is Saml2Response samlResponse)
            {
                if (samlResponse.Assertion?.Signature != null)
                {
                    return true;
                }
            }
            return false;
        }

        private async Task<SamlValidationResult> VerifyRedirectMessageSignature(ValidatedSamlMessage request, IReadOnlyCollection<X509Certificate2> signingCertificates)
        {
            // Checked before the certificates, so a missing algorithm is reported even when no
            // certificates are configured.
            if (string.IsNullOrWhiteSpace(request.SignatureAlgorithm))
            {
                return Invalid(request,"Invalid SAML Request", "SAML message missing signature algorithm");
            }
            
            if (!signingCertificates.Any())
            {
                return Invalid(request, "Invalid SAML Request", "SAML message signed using unknown key");
            }

            // Splits the query string into a name-to-value map without URL-decoding, so the signed
            // text is rebuilt from the values as received; for example,
            // ?SAMLRequest=abc&SigAlg=x&Signature=s maps SAMLRequest to abc, SigAlg to x and
            // Signature to s. A parameter without '=' or a repeated name throws.
            var queryString = request.RawUrl.Split('?').Last().Split('&').Select(x => x.Split('=')).ToDictionary(x => x[0], x => x[1]);
            string message;
            // The signed parameter is named SAMLRequest for requests and SAMLResponse for
            // responses.
            switch (request.Message)
            {
                case Saml2Request _:
                    message = "SAMLRequest";
                    break;
                case Saml2Response _:
                    message = "SAMLResponse";
                    break;
                default:
                    return Invalid(request, "Unsupported SAML Request", "Unable to verify SAML message IssueInstant");
            }

            string toValidate;
            // The signed text uses a fixed parameter order, with RelayState only when present; for
            // example, abc, relay r and algorithm x become SAMLRequest=abc&RelayState=r&SigAlg=x
            // whatever order the URL used.
            if (!string.IsNullOrWhiteSpace(request.RelayState))
            {
                toValidate = string.Format(CultureInfo.InvariantCulture,
                    "{0}={1}&RelayState={2}&SigAlg={3}",
                    message,
                    queryString[message],
                    queryString["RelayState"],
                    queryString["SigAlg"]);   
            }
            else
            {
                toValidate = string.Format(CultureInfo.InvariantCulture,
                    "{0}={1}&SigAlg={2}",
                    message,
                    queryString[message],
                    queryString["SigAlg"]);
            }

            // Signature and algorithm come from the message fields, while the signed text comes
            // from the still-encoded query values.
            var validationResult = await signatureValidationService.ValidateRedirectBindingSignature(toValidate, request.Signature, request.SignatureAlgorithm, signingCertificates);

            return validationResult.IsValid ? new SamlValidationResult(request) : Invalid(request, validationResult.Error, validationResult.ErrorMessage);
        }

        private async Task<SamlValidationResult> VerifyPostMessageSignature(ValidatedSamlMessage request, IReadOnlyCollection<X509Certificate2> signingCertificates)
        {
            // Re-parses the decoded XML so the service verifies the root element, the same element
            // under which IsMessageSigned found the Signature.
            var xmldoc = request.DecodedRawSamlMessage.CreateFromString();
            if (xmldoc.DocumentElement == null)
            {
                return Invalid(request, "Invalid SAML Request", "Unable to load message signature xml");
            }

            var validationResult = await signatureValidationService.ValidateXmlSignature(xmldoc.DocumentElement, signingCertificates);

            return validationResult.IsValid ?  new SamlValidationResult(request) : Invalid(request, validationResult.Error, validationResult.ErrorMessage);
        }

        private async Task<SamlValidationResult> VerifyAssertionSignature(ValidatedSamlMessage request, IReadOnlyCollection<X509Certificate2> signingCertificates)
        {
            // The assertion element comes from the parsed Saml2Response; a non-response or a
            // missing AssertionXml yields an error, which the caller throws.
            var xmldoc = (request.Message as Saml2Response)?.AssertionXml;
            if (xmldoc == null)
            {
                return Invalid(request, "Invalid SAML Request", "Unable to load assertion signature xml");
            }

            // Verified against the same certificates chosen for the message.
            var validationResult = await signatureValidationService.ValidateXmlSignature(xmldoc, signingCertificates);

            return validationResult.IsValid ? new SamlValidationResult(request) : Invalid(request, validationResult.Error, validationResult.ErrorMessage);
        }
    }
}

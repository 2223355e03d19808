/*
 * Verifies SAML message signatures against a set of trusted certificates. It handles both the
 * HTTP-Redirect binding, a detached signature over query string data, and signed XML elements.
 * Each public method rejects missing input with ArgumentNullException, but reports signature
 * problems as a failed SignatureValidationResult built through Invalid rather than by throwing.
 * The XML path first uses ReferencesElement to require that the signature's single reference
 * points at the element being validated, and only then tries any key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using IdentityServer4.Saml.Exceptions;
using IdentityServer4.Saml.Extensions;
using IdentityServer4.Saml.Services.Models;

namespace IdentityServer4.Saml.Services.Interfaces
{
    /// <inheritdoc />
    public class SamlSignatureValidationService : ISamlSignatureValidationService
    {
        /// <inheritdoc />
        public Task<SignatureValidationResult> ValidateRedirectBindingSignature(string signedData, string signature, string signatureAlgorithm, IReadOnlyCollection<X509Certificate2> signingCertificates)
        {
            if (string.IsNullOrWhiteSpace(signedData))
            {
                throw new ArgumentNullException(nameof(signedData));
            }

            if (string.IsNullOrWhiteSpace(signature))
            {
                throw new ArgumentNullException(nameof(signature));
            }

            if (string.IsNullOrWhiteSpace(signatureAlgorithm))
            {
                throw new ArgumentNullException(nameof(signatureAlgorithm));
            }

            // An empty certificate collection is rejected the same way as a null one.
            if (signingCertificates == null || !signingCertificates.Any())
            {
                throw new ArgumentNullException(nameof(signingCertificates));
            }

            // This maps the algorithm URI to a signature description; a null result means the
            // algorithm is unsupported and yields a failure result, not an exception.
            var signatureDescriptionType = signatureAlgorithm.SignatureDescriptionParser();
            if (signatureDescriptionType == null)
            {
                return Invalid("Unsupported SAML Request", "SAML message signed using unsupported algorithm");
            }

            var messageDigest = signatureDescriptionType.CreateDigest();
            if (messageDigest == null)
            {
                throw new ValidatorException(
                    "Unable to create digest. Signing algorithm of '" + signatureAlgorithm + "' is supported but was unable to initialize.");
            }

            var messageBytes = Encoding.UTF8.GetBytes(signedData);
            // The hash is computed once, and each certificate's deformatter checks the signature
            // against this same digest object.
            messageDigest.ComputeHash(messageBytes);

            var valid = false;
            // Certificates are tried in order, and checking stops at the first one that verifies.
            // Convert.FromBase64String throws FormatException for non-Base64 input, and that
            // exception is not caught here.
            foreach (var cert in signingCertificates)
            {
                if (!valid)
                {
                    valid = signatureDescriptionType.CreateDeformatter(cert.PublicKey.Key).VerifySignature(messageDigest, Convert.FromBase64String(signature));
                }
            }

            if (!valid)
            {
                return Invalid("Invalid SAML Request", "Invalid SAML message signature");
            }

            return Task.FromResult(SignatureValidationResult.Success());
        }

        /// <inheritdoc />
        public Task<SignatureValidationResult> ValidateXmlSignature(XmlElement signedElement, IReadOnlyCollection<X509Certificate2> signingCertificates)
        {
            if (signedElement == null)
            {
                throw new ArgumentNullException(nameof(signedElement));
            }

            if (signingCertificates == null || !signingCertificates.Any())
            {
                throw new ArgumentNullException(nameof(signingCertificates));
            }

            var valid = false;

            var signedXml = new SignedXml(signedElement);

            // The Signature element must be a direct child of the signed element in the XML-DSig
            // namespace, because the indexer only looks at children.
            var signatureElement = signedElement["Signature", "http://www.w3.org/2000/09/xmldsig#"];
            if (signatureElement == null)
            {
                return Invalid("Invalid SAML Request", "Unable to load signature xml");
            }

            signedXml.LoadXml(signatureElement);

            // Tying the reference to this exact element means a valid signature over some other
            // element in the same document is not accepted for this one.
            if (!ReferencesElement(signedXml, signedElement))
            {
                return Invalid("Invalid SAML Request", "Signature reference does not match the signed element");
            }

            foreach (var cert in signingCertificates)
            {
                if (!valid)
                {
                    valid = signedXml.CheckSignature(cert.PublicKey.Key);
                }
            }

            if (!valid)
            {
                // If no trusted certificate verifies, the certificate embedded in KeyInfo is tried
                // only to give a clearer failure message; the result is still a failure.
                // SingleOrDefault throws if more than one X509Data element or certificate is
                // present.
                var providedCert = signedXml.Signature.KeyInfo.OfType<KeyInfoX509Data>().SingleOrDefault()
                    ?.Certificates.OfType<X509Certificate2>()
                    .SingleOrDefault();
                if (providedCert != null)
                {
                    // The true argument checks only the signature value, not the certificate's
                    // chain or validity.
                    if (signedXml.CheckSignature(providedCert, true))
                    {
                        return Invalid("Invalid SAML Request", "SAML signature is valid but uses untrusted key");
                    }
                }
            }

            if (!valid)
            {
                return Invalid("Invalid SAML Request", "Invalid signature");
            }

            return Task.FromResult(SignatureValidationResult.Success());
        }

        /// <summary>
        /// Exactly one Reference is required. An empty URI means the whole document, so it matches
        /// only when the element is the document root. Otherwise the URI must be '#' followed by an
        /// id that equals the element's ID attribute and that GetIdElement resolves to this same
        /// element instance; for example, '#abc' matches an element with ID="abc".
        /// </summary>
        private static bool ReferencesElement(SignedXml signedXml, XmlElement signedElement)
        {
            if (signedXml.SignedInfo.References.Count != 1)
            {
                return false;
            }

            var uri = ((Reference)signedXml.SignedInfo.References[0]).Uri;
            if (string.IsNullOrEmpty(uri))
            {
                return signedElement.OwnerDocument?.DocumentElement == signedElement;
            }

            if (!uri.StartsWith("#", StringComparison.Ordinal) || uri.Length < 2)
            {
                return false;
            }

            var id = uri.Substring(1);
            return id == signedElement.GetAttribute("ID")
                   && signedXml.GetIdElement(signedElement.OwnerDocument, id) == signedElement;
        }

        private static Task<SignatureValidationResult> Invalid(string error, string errorMessage)
        {
            return Task.FromResult(SignatureValidationResult.Failure(error, errorMessage));
        }
    }
}

/*
 * Signs SAML messages with the private key of an X509 certificate, in one of two forms.
 * CreateRedirectBindingSignature hashes the UTF-8 bytes of an already built query string, signs
 * that hash, and returns the Base64 signature URI-escaped, ready to append as a parameter.
 * CreatePostBindingSignature builds an enveloped XML-DSig Signature element that references the
 * message by its ID attribute and carries the certificate in KeyInfo; the caller inserts the
 * element into the message. Both methods fall back to default SigningOptions and reject
 * certificates that have no private key.
 */
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Exceptions;
using IdentityServer4.Saml.Extensions;
using IdentityServer4.Saml.Services.Interfaces;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace IdentityServer4.Saml.Services
{
    /// <summary>
    /// An implementation of ISamlSigningService
    /// </summary>
    /// <seealso cref="IdentityServer4.Saml.Services.Interfaces.ISamlSigningService" />
    public class SamlSigningService : ISamlSigningService
    {
        /// <summary>
        /// Creates the signature for Http Redirect Binding requests
        /// </summary>
        /// <param name="queryString">The query string.</param>
        /// <param name="signingCertificate">The signing certificate.</param>
        /// <param name="options">The signing options.</param>
        /// <returns></returns>
        /// <exception cref="SigningKeyException">Invalid signing key. Must have private key</exception>
        /// <exception cref="CryptographicException">Unsupported signing algorithm</exception>
        public Task<string> CreateRedirectBindingSignature(string queryString, X509Certificate2 signingCertificate, SigningOptions options = null)
        {
            // Without options, the algorithm comes from a default SigningOptions, not from any
            // algorithm text the caller placed in the query string.
            if (options == null) options = new SigningOptions();
            // The private key check runs before any hashing, so a public-only certificate fails
            // fast with SigningKeyException.
            if (!signingCertificate.HasPrivateKey)
            {
                throw new SigningKeyException("Invalid signing key. Must have private key");
            }
            // The parser maps the algorithm identifier to a SignatureDescription. A null result
            // means the algorithm is not recognised, and CryptographicException is thrown.
            var signatureDescription = CryptographyExtensions.SignatureDescriptionParser(options.SignatureAlgorithm);
            if (signatureDescription == null) throw new CryptographicException("Unsupported signing algorithm");

            var dataHash = signatureDescription.CreateDigest();
            // The hash must be computed before CreateSignature is called. That method signs the
            // finished hash value held by this hash object.
            dataHash.ComputeHash(Encoding.UTF8.GetBytes(queryString));

            AsymmetricSignatureFormatter asymmetricSignatureFormatter =
                signatureDescription.CreateFormatter(signingCertificate.PrivateKey.To256Provider());

            var signature = Convert.ToBase64String(asymmetricSignatureFormatter.CreateSignature(dataHash));

            // Base64 can contain '+', '/' and '=', so the signature is escaped for use as a query
            // parameter. For example, "ab+/=" becomes "ab%2B%2F%3D".
            return Task.FromResult(Uri.EscapeDataString(signature));
        }

        /// <summary>
        /// Creates the xmlDigitalSignature element (XmlElement) for Http Post Binding requests
        /// </summary>
        /// <param name="samlMessage">The SAML message.</param>
        /// <param name="signingCertificate">The signing certificate.</param>
        /// <param name="options">The signing options.</param>
        /// <returns></returns>
        /// <exception cref="SigningKeyException">Invalid signing key. Must have private key</exception>
        public Task<XmlElement> CreatePostBindingSignature(XmlElement samlMessage, X509Certificate2 signingCertificate, SigningOptions options = null)
        {
            if (options == null) options = new SigningOptions();
            if (!signingCertificate.HasPrivateKey)
            {
                throw new SigningKeyException("Invalid signing key. Must have private key");
            }
            // Canonicalization and signature method both come from the options, so they match
            // whatever defaults SigningOptions carries.
            var signedXml = new SignedXml(samlMessage)
            {
                SigningKey = signingCertificate.PrivateKey.To256Provider(),
                SignedInfo =
                {
                    CanonicalizationMethod = options.CanonicalizationMethod,
                    SignatureMethod = options.SignatureAlgorithm
                }
            };

            // The reference points at the element whose ID attribute matches. Surrounding
            // whitespace is trimmed so the fragment equals the attribute value.
            var reference = new Reference
            {
                Uri = "#" + samlMessage.GetAttribute("ID").Trim()
            };
            // The enveloped transform leaves the Signature element out of the digest, so the
            // element can be inserted inside the signed message afterwards. Exclusive
            // canonicalization then runs on the result.
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.DigestMethod = options.DigestAlgorithm;

            var exClonicalTransform = new XmlDsigExcC14NTransform();
            reference.AddTransform(exClonicalTransform);

            signedXml.AddReference(reference);

            var keyInfo = new KeyInfo();

            // The certificate is embedded in KeyInfo so a receiver can find the key to verify
            // with.
            keyInfo.AddClause(new KeyInfoX509Data(signingCertificate));
            signedXml.KeyInfo = keyInfo;

            signedXml.ComputeSignature();

            // GetXml returns a detached Signature element. It is not yet part of the message until
            // the caller inserts it.
            return Task.FromResult(signedXml.GetXml());
        }
    }
}

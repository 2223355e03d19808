/*
 * Verifies SAML signatures against a set of trusted certificates, both for redirect-binding query
 * strings and for enveloped XML signatures. The XML path first restricts the signature's scope
 * with ValidateReferences, then uses UpdateSignatureIndex and GetTransform to point the
 * enveloped-signature transform at the right Signature element, and only then checks each
 * certificate. Failures come back as SignatureValidationResult values, while missing arguments
 * throw. The SignaturePosition reflection handle is shared static state read by
 * UpdateSignatureIndex.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;

namespace Cydetra.Saml.Services;

/// <inheritdoc />
public class SamlSignatureValidationService : ISamlSignatureValidationService
{
    /// <summary>
    /// Looked up once by reflection on a non-public instance property; it is null when the runtime
    /// type has no such property, and UpdateSignatureIndex then leaves the transform untouched.
    /// </summary>
    internal static readonly System.Reflection.PropertyInfo? SignaturePosition = typeof(XmlDsigEnvelopedSignatureTransform).GetProperty("SignaturePosition", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
    private readonly ILogger<ISamlSignatureValidationService> logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="SamlSignatureValidationService"/> class.
    /// </summary>
    /// <param name="logger">The <see cref="ILogger{ISamlSignatureValidationService}" /></param>
    public SamlSignatureValidationService(ILogger<ISamlSignatureValidationService> logger)
    {
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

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

        if (signingCertificates == null || !signingCertificates.Any())
        {
            throw new ArgumentNullException(nameof(signingCertificates));
        }

        // An unrecognised algorithm yields a failure result rather than an exception, so callers
        // can report it as an invalid request.
        var signatureDescription = CryptographyExtensions.SignatureDescriptionParser(signatureAlgorithm);
        if (signatureDescription == null)
        {
            return Invalid("Unsupported SAML Request", $"SAML message signed using unsupported algorithm of '{signatureAlgorithm}'");
        }

        var hashAlgorithm = signatureDescription.CreateDigest();
        if (hashAlgorithm == null)
        {
            throw new ValidatorException($"Unable to create digest. Signing algorithm of '{signatureAlgorithm}' is supported but was unable to initialize.");
        }

        // The digest is computed once over the UTF-8 bytes of signedData, and the same hash object
        // is passed to every certificate's deformatter below.
        hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(signedData));

        var verified = false;

        foreach (var cert in signingCertificates)
        {
            // After the first success the remaining certificates are skipped without logging, so
            // only certificates up to the matching one appear in the debug log.
            if (verified)
            {
                continue;
            }

            var publicKey = this.GetPublicKey(cert);
            // The signature is base64-decoded on each pass; text that is not valid base64 throws
            // FormatException instead of producing a failure result.
            verified = signatureDescription.CreateDeformatter(publicKey).VerifySignature(hashAlgorithm, Convert.FromBase64String(signature));

            this.logger.LogDebug("Signature validation " + (verified ? "passed" : "failed") + " against certificate with thumbprint: " + cert.Thumbprint);
        }

        if (!verified)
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

        var verified = false;
        var signedXml = new SignedXml(signedElement);

        // The indexer returns only the first direct child element named Signature in the XML-DSig
        // namespace; deeper Signature elements are not considered here.
        var signatureXml = signedElement["Signature", "http://www.w3.org/2000/09/xmldsig#"] as XmlElement;
        if (signatureXml == null)
        {
            return Invalid("Invalid SAML Request", "Unable to load signature xml");
        }

        try
        {
            signedXml.LoadXml(signatureXml);

            // This must run before UpdateSignatureIndex, because GetTransform throws on zero
            // references while ValidateReferences turns that case into a failure result.
            var referenceValidationResult = ValidateReferences(signedXml, signedElement);
            if (!referenceValidationResult.IsValid)
            {
                return Task.FromResult(referenceValidationResult);
            }

            UpdateSignatureIndex(signedXml, signatureXml);
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex.ToString());

            return Invalid("Invalid SAML Request", "Unable to load signature xml");
        }

        foreach (var cert in signingCertificates)
        {
            if (!verified)
            {
                // The log line after this runs for every certificate and reports the running
                // result, so certificates after a match are also logged as passed.
                verified = signedXml.CheckSignature(this.GetPublicKey(cert));
            }

            this.logger.LogDebug("Signature validation " + (verified ? "passed" : "failed") + " against certificate with thumbprint: " + cert.Thumbprint);
        }

        if (!verified)
        {
            // SingleOrDefault yields null when no X509Data clause or certificate is present, and
            // throws when there are several; this lookup is outside the try block.
            var certificateInKeyInfo = signedXml.Signature?.KeyInfo?.OfType<KeyInfoX509Data>().SingleOrDefault()?.Certificates.OfType<X509Certificate2>().SingleOrDefault();

            this.logger.LogDebug(
                certificateInKeyInfo != null ?
                    "The message has an embedded KeyInfo. Certificate thumbprint: " + certificateInKeyInfo.Thumbprint :
                    "The message does not have an embedded X509Data KeyInfo");

            if (certificateInKeyInfo != null)
            {
                // Passing true checks the signature alone and skips certificate chain validation,
                // which is enough to tell whether the message was signed by its embedded key.
                if (signedXml.CheckSignature(certificateInKeyInfo, true))
                {
                    this.logger.LogDebug("Signature validation passed against the certificate embedded within the message. Thumbprint: " + certificateInKeyInfo.Thumbprint);
                    // A signature that verifies only against the embedded certificate is still
                    // rejected, but with its own message so it can be told apart from a corrupt
                    // signature.
                    return Invalid("Invalid SAML Request", "SAML signature is valid but uses untrusted key");
                }

                this.logger.LogDebug("Signature validation failed against the certificate embedded within the message. Thumbprint: " + certificateInKeyInfo.Thumbprint);
            }
        }

        if (!verified)
        {
            return Invalid("Invalid SAML Request", "Invalid signature");
        }

        return Task.FromResult(SignatureValidationResult.Success());
    }

    /// <summary>
    /// Tries RSA first and then ECDSA, and returns null if the certificate holds neither key type.
    /// </summary>
    internal AsymmetricAlgorithm? GetPublicKey(X509Certificate2 certificate)
    {
        var publicKey = certificate.GetRSAPublicKey() as AsymmetricAlgorithm;
        return publicKey ?? certificate.GetECDsaPublicKey();
    }

    private static Task<SignatureValidationResult> Invalid(string error, string errorMessage)
    {
        return Task.FromResult(SignatureValidationResult.Failure(error, errorMessage));
    }

    internal static void UpdateSignatureIndex(SignedXml signedXml, XmlNode signatureElement)
    {
        if (signedXml == null)
        {
            throw new ArgumentNullException(nameof(signedXml));
        }

        if (signatureElement == null)
        {
            throw new ArgumentNullException(nameof(signatureElement));
        }

        // Signed xml has an additional safeguard that throws whenever signed xml has multiple signatures
        // This limits the scope of XML wrapping attacks by only allowing for a single signature
        // But this also blocks any scenario where signed xml has multiple signature elements and one is not at fault
        // such as when we strip the signature element and may not know the exact index of the signature.
        // To handle this scenario, if SignaturePosition is already set, we override with the dynamically calculated version

        var envelopedSignatureTransform = GetTransform(signedXml);
        if (envelopedSignatureTransform == null)
        {
            return;
        }

        if (SignaturePosition == null)
        {
            return;
        }

        var namespaceManager = new XmlNamespaceManager(signatureElement.OwnerDocument!.NameTable);
        namespaceManager.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
        // Searches every Signature element under the signed element's parent in document order, so
        // the element itself is included in the list.
        var signatures = signatureElement.ParentNode!.SelectNodes(".//ds:Signature", namespaceManager);

        var signatureIndex = 0;

        for (var i = 0; i < signatures!.Count; i++)
        {
            if (ReferenceEquals(signatures[i], signatureElement))
            {
                // The position is 1-based: with two Signature elements under the parent and ours
                // second, the index becomes 2; if no node matches, it stays 0.
                signatureIndex = i + 1;
            }
        }

        SignaturePosition.SetValue(envelopedSignatureTransform, signatureIndex);
    }

    /// <summary>
    /// Only the first reference's transform chain is inspected, and if the chain holds several
    /// enveloped-signature transforms the last one is returned.
    /// </summary>
    internal static Transform? GetTransform(SignedXml signedXml)
    {
        if (signedXml == null)
        {
            throw new ArgumentNullException(nameof(signedXml));
        }

        if (signedXml.SignedInfo.References.Count == 0)
        {
            throw new SamlXmlParsingException("Signature is missing required signing info");
        }

        var firstReference = (Reference?)signedXml.SignedInfo.References[0];
        var transformChain = firstReference?.TransformChain;
        if (transformChain == null)
        {
            return null;
        }

        Transform? signatureTransform = null;

        foreach (var transform in transformChain)
        {
            if (transform is XmlDsigEnvelopedSignatureTransform envelopedSignatureTransform)
            {
                signatureTransform = envelopedSignatureTransform;
            }
        }

        return signatureTransform;
    }

    internal static SignatureValidationResult ValidateReferences(SignedXml signedXml, XmlNode xmlElement)
    {
        // This method is used for validating that the xml signature has limited scope.
        // The intention is to protect against XSW attacks.

        if (signedXml == null)
        {
            throw new ArgumentNullException(nameof(signedXml));
        }

        if (xmlElement == null)
        {
            throw new ArgumentNullException(nameof(xmlElement));
        }

        // An empty reference list and a list of two or more get separate messages, so the logs
        // show which shape was received.
        if (signedXml.SignedInfo.References.Count == 0)
        {
            return SignatureValidationResult.Failure("Invalid SAML Request", "XML signature contains 0 references");
        }

        if (signedXml.SignedInfo.References.Count != 1)
        {
            return SignatureValidationResult.Failure("Invalid SAML Request", "XML signature contains more than 1 reference");
        }

        var reference = (Reference?)signedXml.SignedInfo.References[0];
        if (string.IsNullOrWhiteSpace(reference?.Uri))
        {
            // The reference URI names the XML document subtree that is signed.
            // Empty uri constitutes full document with the exception of the signature element itself.
            // This limits our ability to safeguard against XSW
            return SignatureValidationResult.Failure("Invalid SAML Request", "XML signature contains empty references");
        }

        // Substring(1) drops the leading '#' of a same-document reference, so "#abc" resolves to
        // the element whose ID is "abc".
        var signedElementFromReference = signedXml.GetIdElement(xmlElement.OwnerDocument, reference.Uri.Substring(1));
        if (!ReferenceEquals(signedElementFromReference, xmlElement))
        {
            // The whole document is signed but that's not the xml element we're using.
            // Someone is trying to confuse us.
            return SignatureValidationResult.Failure("Invalid SAML Request", "XML signature contains invalid references");
        }

        // Every transform on the single reference must appear in SamlConstants.AllowedTransforms;
        // one unknown transform rejects the whole signature.
        foreach (Transform transform in reference.TransformChain)
        {
            if (!SamlConstants.AllowedTransforms.Contains(transform.Algorithm))
            {
                return SignatureValidationResult.Failure("Invalid SAML Request", "XML signature uses unsupported XML transform");
            }
        }

        return SignatureValidationResult.Success();
    }
}

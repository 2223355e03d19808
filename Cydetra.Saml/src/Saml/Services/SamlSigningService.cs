/*
 * Produces SAML signatures: a URL-ready signature value for redirect-binding query strings, and an
 * enveloped XML-DSig Signature element for an XML message that carries an ID. The private key is
 * taken from the signing certificate, and SigningOptions supplies the signature, digest and
 * canonicalization algorithms. CreateXmlSignature builds its SignedXml through CreateSignedXml,
 * computes it and returns only the Signature element.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;

namespace Cydetra.Saml.Services;

/// <inheritdoc />
public class SamlSigningService : ISamlSigningService
{
    /// <inheritdoc />
    public Task<string> CreateRedirectBindingSignature(string queryString, X509Certificate2 signingCertificate, SigningOptions options)
    {
        if (string.IsNullOrWhiteSpace(queryString))
        {
            throw new ArgumentNullException(nameof(queryString));
        }

        if (signingCertificate == null)
        {
            throw new ArgumentNullException(nameof(signingCertificate));
        }

        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        // The certificate must expose an RSA or ECDSA private key; the key is fetched again below
        // when the formatter is created.
        if (this.GetPrivateKey(signingCertificate) == null)
        {
            throw new SigningKeyException("Invalid signing certificate. Certificate must contain private key");
        }

        var signatureDescription = CryptographyExtensions.SignatureDescriptionParser(options.SignatureAlgorithm);
        if (signatureDescription == null)
        {
            throw new CryptographicException($"Unsupported signing algorithm of '{options.SignatureAlgorithm}'");
        }

        var hashAlgorithm = signatureDescription.CreateDigest();
        // The digest is computed over the UTF-8 bytes of the exact query string given, so the
        // verifier must hash the same characters in the same order.
        hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(queryString));

        var signature = Convert.ToBase64String(signatureDescription.CreateFormatter(this.GetPrivateKey(signingCertificate)).CreateSignature(hashAlgorithm));

        // The base64 output can contain '+', '/' and '=', so it is percent-encoded for use as a
        // query parameter value.
        var encodedSignature = Uri.EscapeDataString(signature);

        return Task.FromResult(encodedSignature);
    }

    /// <inheritdoc />
    public Task<XmlElement> CreateXmlSignature(XmlElement samlMessage, X509Certificate2 signingCertificate, SigningOptions options)
    {
        if (samlMessage == null)
        {
            throw new ArgumentNullException(nameof(samlMessage));
        }

        if (signingCertificate == null)
        {
            throw new ArgumentNullException(nameof(signingCertificate));
        }

        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        var privateKey = this.GetPrivateKey(signingCertificate);

        if (privateKey == null)
        {
            throw new SigningKeyException("Invalid signing certificate. Certificate must contain private key");
        }

        // The KeyInfo embeds the signing certificate, so the resulting Signature carries it as
        // X509Data.
        var signedXml = this.CreateSignedXml(samlMessage, privateKey, new KeyInfoX509Data(signingCertificate), options);

        signedXml.ComputeSignature();

        // Returns the computed Signature element only; it is not added to samlMessage here, so the
        // caller must place it in the message.
        var xmlElement = signedXml.GetXml();

        return Task.FromResult(xmlElement);
    }

    /// <inheritdoc />
    public AsymmetricAlgorithm? GetPrivateKey(X509Certificate2 certificate)
    {
        var privateKey = certificate.GetRSAPrivateKey() as AsymmetricAlgorithm;

        return privateKey ?? certificate.GetECDsaPrivateKey();
    }

    /// <inheritdoc />
    public SignedXml CreateSignedXml(XmlElement xml, AsymmetricAlgorithm privateKey, KeyInfoClause keyInfoClause, SigningOptions options)
    {
        if (xml == null)
        {
            throw new ArgumentNullException(nameof(xml));
        }

        if (privateKey == null)
        {
            throw new ArgumentNullException(nameof(privateKey));
        }

        if (keyInfoClause == null)
        {
            throw new ArgumentNullException(nameof(keyInfoClause));
        }

        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        var id = xml.GetAttribute("ID");

        // GetAttribute returns an empty string when the attribute is missing, which is caught here
        // as well as a blank value.
        if (string.IsNullOrWhiteSpace(id))
        {
            throw new SamlSigningException("Signing service attempted to sign XML element without an ID");
        }

        var signedXml = new SignedXml(xml)
        {
            SigningKey = privateKey,
            SignedInfo =
        {
            CanonicalizationMethod = options.CanonicalizationMethod,
            SignatureMethod = options.SignatureAlgorithm,
        }
        };

        var reference = new Reference();
        // The reference points at the element's own ID, trimmed, so the digest covers exactly that
        // element and its descendants.
        reference.Uri = "#" + id.Trim();
        reference.DigestMethod = options.DigestAlgorithm;
        // The enveloped transform comes first so the Signature element is removed before exclusive
        // canonicalization; the signature can then sit inside the signed element without changing
        // the digest.
        reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        reference.AddTransform(new XmlDsigExcC14NTransform());

        signedXml.AddReference(reference);

        var keyInfo = new KeyInfo();
        keyInfo.AddClause(keyInfoClause);

        signedXml.KeyInfo = keyInfo;

        return signedXml;
    }
}

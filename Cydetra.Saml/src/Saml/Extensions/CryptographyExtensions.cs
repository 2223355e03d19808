using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

namespace Cydetra.Saml.Extensions;

public static class CryptographyExtensions
{
    /// <summary>
    /// The signature description for an XML signature algorithm URI: the one CryptoConfig has,
    /// else RSA PKCS#1 for the four RSA URIs (CryptoConfig knows none of them on .NET), else null.
    /// </summary>
    public static SignatureDescription SignatureDescriptionParser(string signatureAlgorithm) =>
        CryptoConfig.CreateFromName(signatureAlgorithm) as SignatureDescription
        ?? signatureAlgorithm switch
        {
            SignedXml.XmlDsigRSASHA1Url => new RsaPkcs1SignatureDescription("SHA1"),
            SignedXml.XmlDsigRSASHA256Url => new RsaPkcs1SignatureDescription("SHA256"),
            SignedXml.XmlDsigRSASHA384Url => new RsaPkcs1SignatureDescription("SHA384"),
            SignedXml.XmlDsigRSASHA512Url => new RsaPkcs1SignatureDescription("SHA512"),
            _ => null
        };

    private sealed class RsaPkcs1SignatureDescription : SignatureDescription
    {
        private readonly string hashAlgorithm;

        public RsaPkcs1SignatureDescription(string hashAlgorithm)
        {
            this.hashAlgorithm = hashAlgorithm;
            KeyAlgorithm = typeof(RSA).AssemblyQualifiedName;
            FormatterAlgorithm = typeof(RSAPKCS1SignatureFormatter).AssemblyQualifiedName;
            DeformatterAlgorithm = typeof(RSAPKCS1SignatureDeformatter).AssemblyQualifiedName;
        }

        public override HashAlgorithm CreateDigest() => hashAlgorithm switch
        {
            "SHA1" => SHA1.Create(),
            "SHA384" => SHA384.Create(),
            "SHA512" => SHA512.Create(),
            _ => SHA256.Create()
        };

        public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
        {
            var formatter = new RSAPKCS1SignatureFormatter(key);
            formatter.SetHashAlgorithm(hashAlgorithm);
            return formatter;
        }

        public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
        {
            var deformatter = new RSAPKCS1SignatureDeformatter(key);
            deformatter.SetHashAlgorithm(hashAlgorithm);
            return deformatter;
        }
    }
}

using System.Security.Cryptography;

namespace Cydetra.Saml.Extensions;

public static class CryptographyExtensions
{
    /// <summary>
    /// The signature description registered for an XML signature algorithm URI, or null.
    /// </summary>
    public static SignatureDescription SignatureDescriptionParser(string signatureAlgorithm) =>
        CryptoConfig.CreateFromName(signatureAlgorithm) as SignatureDescription;
}

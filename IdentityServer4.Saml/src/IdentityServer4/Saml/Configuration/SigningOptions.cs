namespace IdentityServer4.Saml.Configuration
{
    /// <summary>
    /// How XML signatures are made: signature and digest algorithms, canonicalization.
    /// </summary>
    public class SigningOptions
    {
        /// <summary>
        /// RSA with SHA-256 for signatures and SHA-256 for digests; SamlIdpOptions starts from
        /// these same constants.
        /// </summary>
        public const string DefaultSignatureAlgorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
        public const string DefaultDigestAlgorithm = "http://www.w3.org/2001/04/xmlenc#sha256";

        public string SignatureAlgorithm { get; set; } = DefaultSignatureAlgorithm;

        public string DigestAlgorithm { get; set; } = DefaultDigestAlgorithm;

        /// <summary>
        /// Exclusive canonicalization, without comments.
        /// </summary>
        public string CanonicalizationMethod { get; set; } = "http://www.w3.org/2001/10/xml-exc-c14n#";
    }
}

using System;
using System.Collections.Generic;

namespace IdentityServer4.Saml.Configuration
{
    /// <summary>
    /// Options of the SAML identity provider plug-in (AddSamlPlugin).
    /// </summary>
    public class SamlIdpOptions : SamlOptions
    {
        /// <summary>Name the licence was issued to.</summary>
        public string Licensee { get; set; }

        /// <summary>The licence key; checked before an endpoint runs.</summary>
        public string LicenseKey { get; set; }

        /// <summary>Path of the SAML endpoints (metadata, sso, slo) under the identity server.</summary>
        public string SamlEndpoint { get; set; } = "saml";

        /// <summary>Whether AuthnRequests (and LogoutRequests) must be signed; also said in the metadata.</summary>
        public bool WantAuthenticationRequestsSigned { get; set; }

        /// <summary>How long a received request is trusted after its IssueInstant.</summary>
        public TimeSpan RequestTrustLength { get; set; } = TimeSpan.FromMinutes(5);

        /// <summary>Whether the subject confirmation data of an assertion carries NotBefore.</summary>
        public bool IncludeSubjectConfirmationDataNotBefore { get; set; }

        /// <summary>Name ID format used when the request asks for none.</summary>
        public string DefaultNameIdentifierFormat { get; set; } = "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified";

        /// <summary>Claim type to attribute name mapping for service providers that have none of their own; claims it does not name are left out.</summary>
        public IDictionary<string, string> DefaultClaimMapping { get; set; } = new Dictionary<string, string>();

        /// <summary>Signature algorithms used for what the identity provider signs.</summary>
        public string SignatureAlgorithm { get; set; } = SigningOptions.DefaultSignatureAlgorithm;

        public string DigestAlgorithm { get; set; } = SigningOptions.DefaultDigestAlgorithm;

        /// <summary>What the metadata document says besides the endpoints and keys.</summary>
        public MetadataOptions Metadata { get; set; } = new MetadataOptions();

        public SamlUserInteractionOptions UserInteraction { get; set; } = new SamlUserInteractionOptions();

        public SigningOptions ToSigningOptions() => new SigningOptions
        {
            SignatureAlgorithm = SignatureAlgorithm,
            DigestAlgorithm = DigestAlgorithm
        };
    }
}

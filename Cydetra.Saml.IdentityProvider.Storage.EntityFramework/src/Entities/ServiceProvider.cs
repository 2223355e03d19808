using System.Collections.Generic;

namespace Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities
{
    /// <summary>
    /// Stored SAML service provider; the console links it to a client through EntityId = ClientId.
    /// </summary>
    public class ServiceProvider
    {
        public int Id { get; set; }

        public string EntityId { get; set; }

        public List<SigningCertificate> SigningCertificates { get; set; }

        /// <summary>
        /// Raw certificate bytes; null when assertions are not encrypted.
        /// </summary>
        public byte[]? EncryptionCertificate { get; set; }

        public List<SingleLogoutService> SingleLogoutServices { get; set; }

        public List<AssertionConsumerService> AssertionConsumerServices { get; set; }

        public List<ArtifactResolutionService> ArtifactResolutionServices { get; set; }

        public List<SamlClaimMap> ClaimsMapping { get; set; }

        public bool SignAssertions { get; set; }

        public bool EncryptAssertions { get; set; }

        public bool RequireSamlMessageDestination { get; set; }

        public bool AllowIdpInitiatedSso { get; set; }

        public bool? RequireAuthenticationRequestsSigned { get; set; }

        public string? NameIdentifierFormat { get; set; }

        public string? ArtifactDeliveryBindingType { get; set; }

        public bool? RequireSignedArtifactResponses { get; set; }

        public bool? RequireSignedArtifactResolveRequests { get; set; }
    }
}

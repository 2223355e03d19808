namespace IdentityServer4.Saml.EntityFramework.Entities
{
    using System.Collections.Generic;

    /// <summary>
    /// Holds all information about a single trusted Service Provider
    /// </summary>
    public class ServiceProvider
    {
        /// <summary>
        /// Gets / sets the Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets / sets the entity id
        /// </summary>
        public string EntityId { get; set; }

        /// <summary>
        /// Gets / sets the signing certificates
        /// </summary>
        public List<SigningCertificate> SigningCertificates { get; set; }

        /// <summary>
        /// Gets / sets the encryption certificate
        /// </summary>
        public byte[] EncryptionCertificate { get; set; }

        /// <summary>
        /// Gets / sets the single logout services
        /// </summary>
        public List<SingleLogoutService> SingleLogoutServices { get; set; }

        /// <summary>
        /// Gets / sets the assertion consumer services
        /// </summary>
        public List<AssertionConsumerService> AssertionConsumerServices { get; set; }

        /// <summary>
        /// Gets / sets the claims mapping
        /// </summary>
        public List<SamlClaimMap> ClaimsMapping { get; set; }

        /// <summary>
        /// Gets / sets a value indicating whether to sign the assertions or not
        /// </summary>
        public bool SignAssertions { get; set; }

        /// <summary>
        /// Gets / sets a value indicating whether to encrypt the assertions or not
        /// </summary>
        public bool EncryptAssertions { get; set; }

        /// <summary>
        /// Gets / sets a value indicating whether the AssertionConsumerServiceUrl or SingleLogoutServiceUrl must be specified, if a SAMLRequest is received
        /// </summary>
        public bool RequireSamlMessageDestination { get; set; }

        /// <summary>
        /// Gets / sets a value indicating whether to allow idpInitiated SSO
        /// </summary>
        public bool AllowIdpInitiatedSso { get; set; }

        /// <summary>
        /// Gets / sets a value indicating whether requests received are required to be signed, the default value has no effect
        /// </summary>
        public bool? RequireAuthenticationRequestsSigned { get; set; }
    }
}

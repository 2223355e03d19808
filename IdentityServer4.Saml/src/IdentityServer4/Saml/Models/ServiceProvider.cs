/*
 * Holds the settings for one service provider: entity ID, certificates, logout and assertion
 * consumer endpoints, claim mapping, and flags for signing, encryption, destination checks and
 * IdP-initiated sign-on. Assertion signing and destination checks default to on.
 * RequireAuthenticationRequestsSigned starts null, and the lists start empty.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace IdentityServer4.Saml.Models
{
    public class ServiceProvider
    {
        public string EntityId { get; set; }
        public bool SignAssertions { get; set; } = true;
        public bool RequireSamlMessageDestination { get; set; } = true;
        public bool? RequireAuthenticationRequestsSigned { get; set; }
        public List<X509Certificate2> SigningCertificates { get; set; } = new List<X509Certificate2>();
        public List<Service> SingleLogoutServices { get; set; } = new List<Service>();
        public List<Service> AssertionConsumerServices { get; set; } = new List<Service>();
        public X509Certificate2 EncryptionCertificate { get; set; }
        public IDictionary<string, string> ClaimsMapping { get; set; }
        public bool EncryptAssertions { get; set; }
        public bool AllowIdpInitiatedSso { get; set; }
    }
}

/*
 * Holds an identity provider's entity ID, its single sign-on services and its signing
 * certificates; both lists start empty rather than null.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace IdentityServer4.Saml.Models
{
    public class IdentityProvider
    {
        public string EntityId { get; set; }
        public List<Service> SingleSignOnService { get; set; } = new List<Service>();
        public List<X509Certificate2> SigningCertificates { get; set; } = new List<X509Certificate2>();
    }
}

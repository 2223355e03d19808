/*
 * Holds the values used to describe an identity provider in metadata: entity ID, sign-on and
 * logout endpoints, and a certificate string.
 */
using Cydetra.AspNetCore.Authentication.Saml2p;

namespace IdentityServer4.Saml.Models
{
    internal class SamlMetadataOptions
    {
        public string EntityId { get; set; }
        public SamlEndpoint SingleSignOnServiceEndpoint { get; set; }
        public SamlEndpoint SingleLogoutServiceEndpoint { get; set; }
        public string X509Certificate { get; set; }
    }
}

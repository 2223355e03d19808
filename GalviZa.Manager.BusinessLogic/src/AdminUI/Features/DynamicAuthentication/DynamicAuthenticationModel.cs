/*
 * Holds one dynamic provider in business form. OidcOptions and SamlOptions are public fields, and
 * the mappers fill only the one matching Type. Enabled defaults to true.
 */
using Duende.IdentityServer.Models;

namespace AdminUI.Features.DynamicAuthentication
{
    public class DynamicAuthenticationModel
    {
        public string Scheme { get; set; }
        public DynamicAuthenticationType Type { get; set; }
        public string DisplayName { get; set; }
        public bool NonEditable { get; set; }
        public bool Enabled { get; set; } = true;
        public DuendeOidcOptions OidcOptions;
        public SamlOptions SamlOptions;
    }

}

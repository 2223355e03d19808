/*
 * Carries a provider's OIDC settings. UsePkce and GetClaimsFromUserInfoEndpoint default to true,
 * and DeleteSecret makes the mapper clear the stored secret.
 */
using System.Collections.Generic;

namespace AdminUI.Features.DynamicAuthentication
{
    public class DuendeOidcOptions 
    {
        public string Authority { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public bool DeleteSecret { get; set; }
        public ICollection<string> Scope { get; set; }
        public bool UsePkce { get; set; } = true;
        public bool GetClaimsFromUserInfoEndpoint { get; set; } = true;
    }
}

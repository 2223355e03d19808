using System.Collections.Generic;
using Newtonsoft.Json;

namespace GalviZa.Manager.BusinessLogic.Models
{
    /// <summary>
    /// An OpenID Connect authority's discovery document (/.well-known/openid-configuration), as the
    /// console offers it when an OIDC provider is set up.
    /// </summary>
    public class DiscoveryDocument
    {
        /// <summary>
        /// These are Newtonsoft.Json attributes, so the snake_case key mapping applies only when
        /// this type goes through that serializer. System.Text.Json ignores them.
        /// </summary>
        [JsonProperty("issuer")]
        public string Issuer { get; set; }

        [JsonProperty("authorization_endpoint")]
        public string AuthorizationEndpoint { get; set; }

        [JsonProperty("token_endpoint")]
        public string TokenEndpoint { get; set; }

        [JsonProperty("userinfo_endpoint")]
        public string UserInfoEndpoint { get; set; }

        [JsonProperty("end_session_endpoint")]
        public string EndSessionEndpoint { get; set; }

        [JsonProperty("jwks_uri")]
        public string JwksUri { get; set; }

        /// <summary>
        /// A key missing from the document leaves its list null, not empty.
        /// </summary>
        [JsonProperty("scopes_supported")]
        public List<string> ScopesSupported { get; set; }

        [JsonProperty("response_types_supported")]
        public List<string> ResponseTypesSupported { get; set; }

        [JsonProperty("claims_supported")]
        public List<string> ClaimsSupported { get; set; }
    }
}

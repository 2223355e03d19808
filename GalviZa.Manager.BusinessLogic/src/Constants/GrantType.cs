namespace GalviZa.Manager.BusinessLogic.Constants
{
    /// <summary>
    /// OAuth2 grant types.
    /// Pulled from https://openid.net/specs/openid-connect-core-1_0.html#Authentication
    /// </summary>
    public static class GrantType
    {
        /// <summary>
        /// Implicit OpenID Connect grant type.
        /// </summary>
        public const string Implicit = "implicit";

        /// <summary>
        /// Hybrid OpenID Connect grant type.
        /// </summary>
        public const string Hybrid = "hybrid";

        /// <summary>
        /// Authorization Code OpenID Connect 1.0 core spec.
        /// </summary>
        public const string AuthorizationCode = "authorization_code";

        /// <summary>
        /// Client Credentials OAuth 2.0 core spec:
        /// http://tools.ietf.org/html/rfc6749#section-10.6
        /// http://tools.ietf.org/html/rfc6749#section-4.1
        /// </summary>
        public const string ClientCredentials = "client_credentials";

        /// <summary>
        /// ResourceOwnerPassword OAuth 2.0 core spec:
        /// http://tools.ietf.org/html/rfc6749#section-10.6
        /// http://tools.ietf.org/html/rfc6749#section-4.3
        /// </summary>
        public const string ResourceOwnerPassword = "password";

        /// <summary>
        /// Device flow grant type
        /// Specs: https://tools.ietf.org/html/rfc8628#section-3.1
        /// </summary>
        public const string DeviceFlow = "urn:ietf:params:oauth:grant-type:device_code";

        /// <summary>
        /// CIBA OpenID Connect grant type.
        /// </summary>
        public const string CIBA = "urn:openid:params:grant-type:ciba";
    }
}

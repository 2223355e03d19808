/*
 * Short lowercase identifiers for the OpenID Connect, WS-Federation and SAML 2.0 protocols.
 */
namespace GalviZa.Manager.BusinessLogic.Constants
{
    public static class ProtocolTypes
    {
        public const string OpenIdConnect = "oidc";
        public const string WsFederation = "wsfed";
        public const string Saml2p = "saml2p";
    }
}

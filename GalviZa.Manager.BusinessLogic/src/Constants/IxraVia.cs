/*
 * Holds two read-only handler name strings, exposed as Oidc and Saml.
 */
namespace GalviZa.Manager.BusinessLogic.Constants
{
    public static class IxraVia
    {
        public static readonly string Oidc = "OpenIdConnectHandler";
        public static readonly string Saml = "Saml2pAuthenticationHandler";
    }
}

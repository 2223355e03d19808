/*
 * Constants that name the SAML2P authentication scheme and its display text.
 */
namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    public static class Saml2pDefaults
    {
        public const string AuthenticationScheme = "Saml2p";

        public const string DisplayName = "SAML2P";
    }
}

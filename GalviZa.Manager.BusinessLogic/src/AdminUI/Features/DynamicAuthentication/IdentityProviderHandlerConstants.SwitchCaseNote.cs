/*
 * Holds the handler type strings for OpenID Connect and SAML2P identity providers.
 */
namespace AdminUI.Features.DynamicAuthentication;

public static class IdentityProviderHandlerConstants
{
    public const string DuendeOpenId = "oidc";

    public const string DuendeSAML = "saml2p";
}

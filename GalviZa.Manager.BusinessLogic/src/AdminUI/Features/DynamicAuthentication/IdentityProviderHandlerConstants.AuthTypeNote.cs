/*
 * Holds the handler type strings for OpenID Connect and SAML identity providers.
 */
namespace AdminUI.Features.DynamicAuthentication;

public static class IdentityProviderHandlerConstants
{
    public const string DuendeOpenId = "oidc";
    public const string DuendeSAML = "saml2p";
}

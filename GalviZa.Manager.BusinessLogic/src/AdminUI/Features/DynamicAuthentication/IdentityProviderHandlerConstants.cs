/*
 * Keys naming the OpenID Connect ("oidc") and SAML2P ("saml2p") identity provider handler types.
 */
namespace AdminUI.Features.DynamicAuthentication;

public static class IdentityProviderHandlerConstants
{
    public const string DuendeOpenId = "oidc";
    public const string DuendeSAML = "saml2p";
}

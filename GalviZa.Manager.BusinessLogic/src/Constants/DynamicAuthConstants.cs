/*
 * Holds the protocol identifiers for OIDC and SAML2P dynamic authentication, and two lowercase
 * state strings.
 */
namespace GalviZa.Manager.BusinessLogic.Constants;

public static class DynamicAuthConstants
{
    public const string OIDC = "oidc";
    public const string SAML = "saml2p";

    public static readonly string Enabled = "enabled";
    public static readonly string Disabled = "disabled";
}

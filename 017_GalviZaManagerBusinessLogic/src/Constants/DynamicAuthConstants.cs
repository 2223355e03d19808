namespace GalviZa.Manager.BusinessLogic.Constants;

/// <summary>
/// OIDC and SAML hold the scheme identifiers used for dynamic providers. Enabled and Disabled hold
/// state filter values.
/// </summary>
public static class DynamicAuthConstants
{
    public static readonly string OIDC = "oidc";
    public static readonly string SAML = "saml2p";

    public static readonly string Enabled = "enabled";
    public static readonly string Disabled = "disabled";
}

#nullable disable

namespace GalviZa.Manager.UI.License
{
    // Audience that can be granted via a license
    public enum LicenseAudience
    {
        /// <summary>
        /// None comes first, so a default value grants no audience.
        /// </summary>
        None,
        AdminUI,
        SAML2P,
        WSFED,
        DynamicAuth,
        KeyManagement,
        FIDO,
        Enforcer,
        SCIM,
        RiskBasedAuthentication
    }
}

/*
 * License audiences; None is the zero value and so the default.
 */
namespace GalviZa.Manager.UI.Duende.License;

public enum LicenseAudience
{
    None,
    AdminUI,
    SAML2P,
    WSFED,
    DynamicAuth,
    KeyManagement,
    FIDO,
    Enforcer,
    SCIM,
    RiskBasedAuthentication,
    KeyRotation
}

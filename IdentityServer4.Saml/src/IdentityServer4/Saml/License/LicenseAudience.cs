/*
 * Products a licence can target; None is the zero value and the default.
 */
namespace IdentityServer4.Saml.License
{
    public enum LicenseAudience
    {
        None,
        AdminUI,
        SAML2P,
        WSFED,
        DynamicAuth,
        KeyManagement,
        FIDO
    }
}

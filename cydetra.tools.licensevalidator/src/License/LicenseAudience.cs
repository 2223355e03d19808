/*
 * Product area a license is issued for. Validate requires exact equality, and None is the default
 * 0.
 */
namespace cydetra.tools.licensevalidator.License
{
    public enum LicenseAudience
    {
        None,
        AdminUI,
        SAML,
        WsFed,
        DynamicAuthProvider
    }
}

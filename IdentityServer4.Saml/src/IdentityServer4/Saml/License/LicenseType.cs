/*
 * Licence categories; None is the zero value and the default.
 */
namespace IdentityServer4.Saml.License
{
    public enum LicenseType
    {
        None,
        Production,
        NonProduction,
        Demo
    }
}

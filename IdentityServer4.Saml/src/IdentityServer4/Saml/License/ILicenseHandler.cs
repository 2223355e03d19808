/*
 * Validates, verifies and reads licence strings into LicenseData, with an overload that also
 * checks licensee and build date.
 */
namespace IdentityServer4.Saml.License
{
    public interface ILicenseHandler
    {
        LicenseData Validate(string licence, LicenseAudience audience);
        LicenseData Validate(string license, string licensee, LicenseAudience audience, System.DateTime buildDate);

        bool Verify(string license);

        LicenseData Read(string license);
    }
}

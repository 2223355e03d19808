/*
 * Declares reading, verifying and validating license strings, generally or for a licensee and
 * audience.
 */
namespace GalviZa.Manager.UI.Duende.License;

internal interface ILicenseHandler
{
    LicenseData ValidateAdminUI(string license);
    LicenseData Validate(string licence, string licensee, LicenseAudience audience);
    bool Verify(string license);

    LicenseData Read(string license);
}

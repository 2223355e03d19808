/*
 * Declares license checks: validate for the admin UI or for a licensee and audience, verify, and
 * read.
 */
namespace Cydetra.DynamicAuthenticationProviders.License;

internal interface ILicenseHandler
{
	LicenseData ValidateAdminUI(string license);
	LicenseData Validate(string licence, string licensee, LicenseAudience audience);
	bool Verify(string license);
	LicenseData Read(string license);
}

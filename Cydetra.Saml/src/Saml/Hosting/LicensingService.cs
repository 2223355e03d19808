/*
 * Checks that a licensee and license key are configured and passes them to one shared license
 * handler, which ResetCache replaces with a new instance.
 */
using Cydetra.Saml.License;

namespace Cydetra.Saml.Hosting;

internal static class LicensingService
{
    private static ILicenseHandler licenseHandler = new CachingLicenseHandler();

    internal static void ResetCache() => licenseHandler = new CachingLicenseHandler();

    /// <summary>
    /// A blank licensee or key fails with InvalidLicenseException before the handler is ever
    /// called.
    /// </summary>
    internal static void VerifyLicenseKey(string licensee, string licenseKey)
    {
        if (string.IsNullOrWhiteSpace(licensee))
        {
            throw new InvalidLicenseException($"Licensee has not been configured in SAML options");
        }

        if (string.IsNullOrWhiteSpace(licenseKey))
        {
            throw new InvalidLicenseException($"License key has not been configured in SAML options");
        }

        licenseHandler.Validate(licenseKey, licensee, LicenseAudience.SAML2P);
    }
}

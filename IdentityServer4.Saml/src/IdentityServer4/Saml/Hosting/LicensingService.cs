/*
 * Checks the configured licensee and license key. It throws InvalidLicenseException when either
 * value is blank. It then has LicenseHandler validate the key for the SAML2P audience against the
 * assembly's build timestamp, using embedded certificates. Finally it requires the licensee to
 * match either the license's organisation or its authority URL.
 */
using System;
using IdentityServer4.Saml;
using IdentityServer4.Saml.Certificate;
using IdentityServer4.Saml.License;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging.Abstractions;

namespace IdentityServer4.Saml.Hosting
{
    internal class LicensingService
    {
        public static void VerifyLicenseKey(string licensee, string licenseKey)
        {
            // A new store and handler are created on every call, so no state carries over between
            // checks.
            var certificateStore = new EmbeddedCertificateStore();
            var licenseHandler = new IdentityServer4.Saml.License.LicenseHandler(certificateStore, new SystemClock(), new NullLogger<IdentityServer4.Saml.License.LicenseHandler>());

            if (string.IsNullOrWhiteSpace(licensee))
            {
                throw new IdentityServer4.Saml.License.InvalidLicenseException("Licensee has not been configured in SAML options");
            }

            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                throw new InvalidLicenseException("License key has not been configured in SAML options");
            }

            var license = licenseHandler.Validate(licenseKey, licensee, LicenseAudience.SAML2P, BuildTimeStampAttribute.GetBuildTimeStamp(typeof(LicensingService)));
            // Matching either field is enough, and the comparison ignores case under the current
            // culture.
            if (!string.Equals(license.Organisation, licensee, StringComparison.CurrentCultureIgnoreCase) && !string.Equals(license.AuthorityURL, licensee, StringComparison.CurrentCultureIgnoreCase))
            {
                throw new InvalidLicenseException("Invalid license key licensee");
            }
        }
    }
}

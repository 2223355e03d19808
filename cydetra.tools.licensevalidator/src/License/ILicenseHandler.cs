/*
 * Contract for licenses: Verify checks only the signature, Read only parses, and Validate does
 * both and then adds further checks.
 */
using System;

namespace cydetra.tools.licensevalidator.License
{
    public interface ILicenseHandler
    {
        LicenseData Validate(string licence, LicenseAudience audience);

        LicenseData Validate(string license, string licensee, LicenseAudience audience, DateTime buildDate);

        bool Verify(string license);

        LicenseData Read(string license);
    }
}

/*
 * Extension checks on both license shapes. A demo license counts as expired once its expiry date
 * is before the current UTC time, and starter mode is an exact type match.
 */
using System;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;

namespace GalviZa.Manager.BusinessLogic.Features.StarterMode
{
    public static class LicenseDataResultExtension
    {
        public static bool IsDemoExpired(this LicenseDataResult license)
        {
            // Upper-casing makes the comparison case-insensitive, so "Demo" and "demo" both match.
            // A null LicenseType throws here.
            if (license.LicenseType.ToUpper() == "DEMO")
            {
                return license.ExpiryDate < DateTime.UtcNow;
            }
            return false;
        }

        public static bool IsDemoExpired(this AdminUiLicenseData license)
        {
            if (license.LicenseType.ToUpper() == "DEMO")
            {
                return license.ExpiryDate < DateTime.UtcNow;
            }
            return false;
        }

        public static bool IsStarterMode(this AdminUiLicenseData license)
        {
            // This is case-sensitive, so "starter" or "STARTER" is not treated as starter mode.
            return license.LicenseType == "Starter";
        }

        public static bool IsStarterMode(this LicenseDataResult license)
        {
            return license.LicenseType == "Starter";
        }
    }
}

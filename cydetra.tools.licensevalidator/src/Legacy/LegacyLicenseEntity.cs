/*
 * Holds the fields of a legacy license: authority URL, nullable client and user limits, a hard
 * expiry date, the signature text, and status and type flags.
 */
using System;

namespace cydetra.tools.licensevalidator.Legacy
{
    public class LegacyLicenseEntity
    {
        public string AuthorityURL { get; set; }

        public int? MaxClients { get; set; }

        public int? MaxUsers { get; set; }
        
        public DateTime HardExpiryDate { get; set; }
        
        public string Signature { get; set; }

        public LegacyLicenseStatus LicenseStatus { get; set; }

        public LegacyLicenseType LicenseType { get; set; }

    }
}

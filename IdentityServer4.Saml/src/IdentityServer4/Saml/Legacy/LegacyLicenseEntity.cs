/*
 * Holds the fields of an older license form: an authority URL, optional client and user limits, a
 * hard expiry date, a signature, a status and a type.
 */
using System;

namespace IdentityServer4.Saml.Legacy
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

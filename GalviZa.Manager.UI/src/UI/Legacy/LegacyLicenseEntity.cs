/*
 * Plain data holder for license fields: authority, client and user limits, hard expiry date,
 * signature, status and type.
 */
using System;

namespace GalviZa.Manager.UI.Legacy;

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

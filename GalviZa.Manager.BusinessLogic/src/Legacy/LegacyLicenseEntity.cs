/*
 * License record in the legacy shape, with a hard expiry date, a signature, a status and a type;
 * the client and user limits are nullable.
 */
namespace GalviZa.Manager.BusinessLogic.Legacy;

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

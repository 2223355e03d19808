namespace GalviZa.Manager.BusinessLogic;

/// <summary>
/// Where the licence is checked: the licence key, the authority it was issued for, and the public
/// certificate that its signature is verified against.
/// </summary>
public class LicensingOptions
{
    public string LicenseKey { get; set; }
    public string AuthorityUrl { get; set; }
    public string CertificatePath { get; set; }
}

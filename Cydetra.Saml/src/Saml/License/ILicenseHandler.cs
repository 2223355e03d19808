namespace Cydetra.Saml.License;

public interface ILicenseHandler
{
    /// <summary>
    /// Throws InvalidLicenseException unless the key is a valid licence for the licensee and
    /// audience.
    /// </summary>
    void Validate(string licenseKey, string licensee, LicenseAudience audience);
}

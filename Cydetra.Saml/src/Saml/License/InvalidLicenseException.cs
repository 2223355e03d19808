namespace Cydetra.Saml.License;

/// <summary>
/// A missing or refused licence; it is the licence validator's exception, so callers catch both
/// as one.
/// </summary>
public class InvalidLicenseException : cydetra.tools.licensevalidator.License.InvalidLicenseException
{
    public InvalidLicenseException(string message) : base(message)
    {
    }
}

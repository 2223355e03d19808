/*
 * Two license failures, wrong audience and expiry, each a parameterless subclass of
 * InvalidLicenseException with a fixed message.
 */
namespace IdentityServer4.Saml.License
{
    public class InvalidAudienceLicenseException : InvalidLicenseException
    {
        public InvalidAudienceLicenseException():base("Audience is invalid for this license")
        {
            
        }
    }

    public class LicenseExpiredException : InvalidLicenseException
    {
        public LicenseExpiredException()
            :base("License has expired")
        {
            
        }
    }

}

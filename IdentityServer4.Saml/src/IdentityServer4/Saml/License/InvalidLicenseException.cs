using System;

namespace IdentityServer4.Saml.License
{
    /// <summary>
    /// Raised when a licence key is missing, malformed, expired or issued to someone else.
    /// </summary>
    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException(string message) : base(message)
        {
        }
    }
}

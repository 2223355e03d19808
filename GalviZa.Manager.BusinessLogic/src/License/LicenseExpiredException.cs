/*
 * Invalid-license error for expiry, with either a default message or one supplied by the caller.
 */
namespace GalviZa.Manager.BusinessLogic.License;

internal class LicenseExpiredException : InvalidLicenseException
{
    public LicenseExpiredException()
        : base($"License has expired")
    {
    }
  
    public LicenseExpiredException(string message)
      : base(message)
    {
    }
}

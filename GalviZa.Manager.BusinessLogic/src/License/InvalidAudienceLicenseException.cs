/*
 * Invalid-license error with a fixed message for a license whose audience does not match.
 */
namespace GalviZa.Manager.BusinessLogic.License;

internal class InvalidAudienceLicenseException : InvalidLicenseException
{
    public InvalidAudienceLicenseException()
        : base($"Audience is invalid for this license")
    {
    }
}

/*
 * Invalid-license error for a non-expiring license when no build date can be found.
 */
namespace GalviZa.Manager.BusinessLogic.License;

internal class MissingBuildDateException : InvalidLicenseException
{
    public MissingBuildDateException()
        : base($"Could not find a build date on the component for non-expiring license")
    {
    }
}

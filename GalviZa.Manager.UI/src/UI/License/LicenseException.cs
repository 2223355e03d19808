/*
 * Defines the exceptions thrown by license checks; three of them derive from
 * InvalidLicenseException, so one catch handles them all. Also provides a build date source that
 * reads BuildTimeStampAttribute from the running assembly.
 */
using System;
using System.Reflection;

namespace GalviZa.Manager.UI.License;

public class InvalidLicenseException : Exception
{
    internal InvalidLicenseException()
    {
    }

    internal InvalidLicenseException(string message) : base(message)
    {
    }

    internal InvalidLicenseException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

internal class FailedToDeserializeLicenseException : Exception
{
    /// <summary>
    /// Wraps whatever failed while decoding or parsing, such as bad base64 or bad JSON, as the
    /// inner exception.
    /// </summary>
    public FailedToDeserializeLicenseException(Exception innerException) : base("Failed to deserialize license", innerException)
    {
    }

}

internal class InvalidAudienceLicenseException : InvalidLicenseException
{
    public InvalidAudienceLicenseException() : base("Audience is invalid for this license")
    {
    }
}

internal class LicenseExpiredException : InvalidLicenseException
{
    public LicenseExpiredException() : base("License has expired")
    {
    }

    public LicenseExpiredException(string message) : base(message)
    {
    }
}

internal class MissingBuildDateException : InvalidLicenseException
{
    public MissingBuildDateException() : base("Could not find a build date on the component for non-expiring license")
    {
    }
}

internal class AssemblyBuildDateProvider : IBuildDateProvider
{
    public bool TryGetBuildDate(out DateTime buildDate)
    {
        // MaxValue is only the out value on the false path; callers should check the return.
        buildDate = DateTime.MaxValue;
        // GetExecutingAssembly is the assembly containing this code, not the caller's.
        var buildTimeStampAttribute = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttribute<BuildTimeStampAttribute>();

        if (buildTimeStampAttribute == null) return false;

        buildDate = buildTimeStampAttribute.Stamp;

        return true;
    }
}

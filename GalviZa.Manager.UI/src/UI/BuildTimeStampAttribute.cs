/*
 * Parses a dd/MM/yyyy string given to an assembly-level attribute into a DateTime, and reads that
 * value back from the assembly that declares a given type. It throws its own exceptions when the
 * text doesn't parse or the attribute is missing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace GalviZa.Manager.UI;

internal class BuildTimeStampAttribute : Attribute
{
    private const string expectedDateFormat = "dd/MM/yyyy";

    public DateTime Stamp;

    public BuildTimeStampAttribute(string timeStamp)
    {
        if (timeStamp == null) throw new ArgumentNullException(nameof(timeStamp));

        try
        {
            // The invariant culture and exact format mean the day comes first and separators must
            // be slashes, whatever the machine's locale.
            this.Stamp = DateTime.ParseExact(timeStamp, expectedDateFormat, CultureInfo.InvariantCulture);
        }
        catch
        {
            throw new BuildTimeStampException(timeStamp + " is not in the form of dd/MM/yyyy ");
        }
    }

    /// <summary>
    /// Uses reflection to get the build time stamp custom attribute attached to the executable .dll.
    /// </summary>
    /// <returns>Component build time stamp.</returns>
    public static DateTime GetBuildTimeStamp(Type component)
    {
        // Only the first attribute is used; with none attached, FirstOrDefault gives null, so
        // result has no value and the missing-stamp exception follows.
        var result = component.Assembly.GetCustomAttributes<BuildTimeStampAttribute>().FirstOrDefault()?.Stamp;

        if (!result.HasValue)
        {
            throw new MissingBuildTimeStampException();
        }

        return result.Value;
    }
}

internal class BuildTimeStampException : Exception
{
    public BuildTimeStampException() { }
    public BuildTimeStampException(string message) : base(message) { }
    public BuildTimeStampException(string message, Exception innerException) : base(message, innerException) { }
}

internal class MissingBuildTimeStampException : Exception
{
    public MissingBuildTimeStampException() : base("Build Time Stamp is missing, license validation can not complete") { }
}

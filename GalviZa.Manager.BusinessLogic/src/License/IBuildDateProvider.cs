namespace GalviZa.Manager.BusinessLogic.License;

/// <summary>
/// Provides the build date of the application.
/// </summary>
internal interface IBuildDateProvider
{
    /// <summary>
    /// Attempts to get the build date of the application.
    /// </summary>
    /// <param name="buildDate">The build date, if available.</param>
    /// <returns><c>true</c> if the build date is available; otherwise, <c>false</c>.</returns>
    bool TryGetBuildDate(out DateTime buildDate);
}

namespace GalviZa.Manager.BusinessLogic.License;

/// <summary>
/// Provides access to the current system time.
/// </summary>
internal interface ISystemClock
{
    /// <summary>
    /// Gets the UTC time.
    /// </summary>
    DateTimeOffset UtcNow { get; }
}

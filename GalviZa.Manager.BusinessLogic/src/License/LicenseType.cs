namespace GalviZa.Manager.BusinessLogic.License;

/// <summary>
/// Represents the type of license.
/// </summary>
public enum LicenseType
{
    /// <summary>
    /// No license is specified.
    /// </summary>
    None = 0,

    /// <summary>
    /// A production license.
    /// </summary>
    Production = 1,

    /// <summary>
    /// A non-production license.
    /// </summary>
    NonProduction = 2,
    /// <summary>
    /// A demo license.
    /// </summary>
    Demo = 3
}

namespace GalviZa.Manager.BusinessLogic.Constants;

/// <summary>
/// Keys of the entries the business logic keeps in the memory cache.
/// </summary>
public static class CacheKeys
{
    public const string LicenseKeyEntry = "LicenseKeyEntry";
}

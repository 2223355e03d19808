/*
 * Holds configuration key names for selecting the database provider and toggling the two migration
 * runs.
 */
namespace GalviZa.Manager.Api
{
    public static class ConfigurationSettings
    {
        public const string DbProvider = "DbProvider";
        public const string RunIdentityServerMigrations = "RunIdentityServerMigrations";
        public const string RunIdentityMigrations = "RunIdentityMigrations";
    }
}

/*
 * Defines the four database provider names as fixed string constants.
 */
namespace GalviZa.Manager.BusinessLogic
{
    public static class SupportedDbProviders
    {
        public const string Sqlite = "Sqlite";
        public const string SqlServer = "SqlServer";
        public const string MySql = "MySql";
        public const string PostgreSql = "PostgreSql";
    }
}

/*
 * Holds one connection string for each database engine named in SupportedDbProviders, each
 * targeting a database called GalviZa. The SQLite file path is relative, so it resolves against
 * the process's working directory.
 */
namespace GalviZa.Manager.BusinessLogic.Constants
{
    public class GalviZaConstants
    {
        public const string SqliteConnectionString = "Filename=./GalviZa.db";
        /// <summary>
        /// Uses Windows integrated security against the local SQLEXPRESS instance, so no user or
        /// password is given.
        /// </summary>
        public const string SqlServerConnectionString = @"Data Source=.\SQLEXPRESS;Initial Catalog=GalviZa;Integrated Security=true;";
        public const string MySqlConnectionString = "server=localhost;database=GalviZa;userid=root;pwd=<PASSWORD>;port=3306;persistsecurityinfo=True;";
        public const string PostgreSqlConnectionString = "Host=localhost;Database=GalviZa;Username=postgres;Password=<PASSWORD>;Port=5432;";
    }
}

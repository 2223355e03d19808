/*
 * Creates unopened ADO.NET connections for each database the admin UI uses, choosing the
 * connection class from the configured provider name. Every public Create method runs the same
 * steps. It calls GetProvider, then GetConnectionString with its own configured string, and passes
 * both results to CreateConnection. The migration flag switches both choices to the migration
 * settings when those are present, so a migration run can target another provider or server than
 * normal operation.
 */
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using System.Data.Common;
using GalviZa.Manager.BusinessLogic.Configuration;
using Microsoft.Data.Sqlite;
using Microsoft.Data.SqlClient;
using MySqlConnector;
using Npgsql;

namespace GalviZa.Manager.UI.Extensions
{
    public class DatabaseConnectionFromConfigFactory : IDuendeDbConnectionFactory
    {
        private readonly IAdminUIConfiguration configuration;

        public DatabaseConnectionFromConfigFactory(IAdminUIConfiguration configuration)
        {
            this.configuration = configuration ?? throw new System.ArgumentNullException(nameof(configuration));
        }

        /// <summary>
        /// The caller owns the returned connection; nothing here opens or disposes it.
        /// </summary>
        public DbConnection CreateAuditRecordsConnection(bool migration = false)
        {
            var dbProvider = GetProvider(migration);
            var connectionString = GetConnectionString(migration, configuration.AuditRecordsConnectionString);

            return CreateConnection(dbProvider, connectionString);
        }

        public DbConnection CreateDataProtectionConnection(bool migration = false)
        {
            var dbProvider = GetProvider(migration);
            var connectionString = GetConnectionString(migration, configuration.DataProtectionConnectionString);

            return CreateConnection(dbProvider, connectionString);
        }

        public DbConnection CreateIdentityConnection(bool migration = false)
        {
            var dbProvider = GetProvider(migration);
            var connectionString = GetConnectionString(migration, configuration.IdentityConnectionString);

            return CreateConnection(dbProvider, connectionString);

        }

        public DbConnection CreateIdentityServerConnection(bool migration = false)
        {
            var dbProvider = GetProvider(migration);
            var connectionString = GetConnectionString(migration, configuration.IdentityServerConnectionString);

            return CreateConnection(dbProvider, connectionString);
        }

        public DbConnection CreateOperationalConnection(bool migration = false)
        {
            var dbProvider = GetProvider(migration);
            var connectionString = GetConnectionString(migration, configuration.OperationalConnectionString);

            return CreateConnection(dbProvider, connectionString);
        }

        /// <summary>
        /// With migration set, MigrationDbProvider is used when it has non-whitespace text,
        /// otherwise DbProvider. This is the same choice MigrationDbContextOptionsFactory makes.
        /// </summary>
        /// <summary>
        /// The configuration store (SAML, dynamic providers) lives in the IdentityServer database.
        /// </summary>
        public DbConnection CreateConfigurationConnection(bool migration = false)
        {
            // Delegates instead of reading a setting of its own. For a given migration flag, the
            // configuration store therefore always gets the same provider and connection string as
            // CreateIdentityServerConnection.
            return CreateIdentityServerConnection(migration);
        }

        private string GetProvider(bool migration)
        {
            // Without the migration flag, DbProvider is read directly and MigrationDbProvider is
            // ignored.
            var dbProvider = migration
                ? configuration.TryGetDbProvider()
                : configuration.DbProvider;

            return dbProvider;
        }

        private string GetConnectionString(bool migration, string nonMigrationConnectionString)
        {
            // Only with migration set and a non-empty MigrationConnectionString is that string
            // used, and then for every database alike. For example, migration true with it empty
            // falls back to the per-database string. A whitespace-only value counts as set here,
            // unlike in the provider choice.
            var connectionString = migration
                ? !string.IsNullOrEmpty(configuration.MigrationConnectionString)
                    ? configuration.MigrationConnectionString
                    : nonMigrationConnectionString
                : nonMigrationConnectionString;

            return connectionString;
        }

        private DbConnection CreateConnection(string dbProvider, string connectionString)
        {
            // Matching is exact and case-sensitive, so "sqlserver" or a null provider reaches the
            // exception below. "PostreSql" is accepted as a second spelling that also yields an
            // Npgsql connection.
            switch (dbProvider)
            {
                case "SqlServer":
                    return new SqlConnection(connectionString);
                case "Sqlite":
                    return new SqliteConnection(connectionString);
                case "MySql":
                    return new MySqlConnection(connectionString);
                case "PostreSql":
                case "PostgreSql":
                    return new NpgsqlConnection(connectionString);
            }

            throw new System.NotImplementedException($"Creating a connection for database provider {dbProvider} not supported.");
        }
    }
}

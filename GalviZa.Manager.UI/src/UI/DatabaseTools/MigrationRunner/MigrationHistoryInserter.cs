/*
 * Writes rows into EF Core's __EFMigrationsHistory table so that a database whose schema already
 * exists is treated as migrated. InsertHistory lists every migration the DbContext defines and
 * creates the history table when the live schema lacks it; when the table exists, it drops
 * migrations already recorded there. It then inserts the rest, stamped with the EF Core assembly
 * version, in one multi-row INSERT. The dialect comes from the configured provider at
 * construction, not from each migration's DbProvider, and decides identifier quoting, the trailing
 * semicolon and column types.
 */
using System.Data.Common;
using System.Reflection;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.Api.Mappers;
using GalviZa.Manager.Mappers;
using GalviZa.Manager.UI.DatabaseTools.SchemaCheck;
using GalviZa.Manager.UI.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using System.Text;
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;

namespace GalviZa.Manager.UI.DatabaseTools.MigrationRunner
{
    public class MigrationHistoryInserter : IMigrationHistoryInserter
    {
        private readonly IDbSchemaService schemaService;
        private readonly IBaseDatabaseConnectionFactory databaseConnectionFactory;
        private readonly DatabaseType dbType;

        public MigrationHistoryInserter(IDbSchemaService schemaService, IBaseDatabaseConnectionFactory databaseConnectionFactory, IAdminUIConfiguration adminUIConfiguration)
        {
            this.schemaService = schemaService ?? throw new ArgumentNullException(nameof(schemaService));
            this.databaseConnectionFactory = databaseConnectionFactory ?? throw new ArgumentNullException(nameof(databaseConnectionFactory));
            ArgumentNullException.ThrowIfNull(adminUIConfiguration);
            var dbProvider = adminUIConfiguration.TryGetDbProvider();
            dbType = DbProviderMapper.MapProviderStringToType(dbProvider);
        }
        
        public void InsertHistory(DbContext dbContext, MigrationType schemaType, Func<IBaseDatabaseConnectionFactory, DbConnection> connectionCreator)
        {
            // GetMigrations returns all migrations in the context's assembly, applied or not, so
            // the filtering against the existing table happens below.
            var migrations = dbContext.Database.GetMigrations().ToList();
            var databaseConnectionDetails = new DatabaseConnectionDetails(dbType, schemaType, connectionCreator);
            var schema = schemaService.GenerateCurrentSchema(databaseConnectionDetails);
            // Names are lower-cased before comparing, so the table counts as present in any letter
            // case; a null schema also leads to creating the table.
            var createHistoryTable = schema == null || schema.All(x => x.Name.ToLower() != "__efmigrationshistory");
            if (!createHistoryTable)
            {
                // Remove existing keys from migrations list
                var existingMigrationKeys = GetExistingMigrationHistoryKeys(connectionCreator);
                // A migration is dropped when its id contains any recorded key as a substring:
                // with key "X_Init" recorded, migration "X_Init" is removed and only later ones
                // remain.
                migrations = migrations.Where(x => existingMigrationKeys.Any(x.Contains) == false).ToList();
            }
            // Returns before opening a connection, so when nothing is left to insert the history
            // table is not created either.
            if (!migrations.Any())
            {
                return;
            }
            var entityVersion = GetEntityFrameworkVersion();
            var genericBuilder = "INSERT INTO __EFMigrationsHistory (MigrationId, ProductVersion) VALUES ";
            // PostgreSQL folds unquoted identifiers to lower case, so the names are double-quoted
            // to reach the mixed-case table EF Core uses.
            if (dbType == DatabaseType.PostgreSql)
            {
                genericBuilder = "INSERT INTO \"__EFMigrationsHistory\" (\"MigrationId\", \"ProductVersion\") VALUES ";
            }
            StringBuilder scriptBuilder = new StringBuilder();
            scriptBuilder.Append(genericBuilder);
            for (int i = 0; i < migrations.Count; i++)
            {
                var migration = migrations.ElementAt(i);
                // Each row except the last is followed by " ,": for migrations A and B with
                // version V the values read "('A', 'V') ,('B', 'V') ".
                scriptBuilder.Append($"('{migration}', '{entityVersion}') {(i == migrations.Count() - 1 ? "" : ",")}");
            }
            if (dbType == DatabaseType.PostgreSql)
            {
                scriptBuilder.Append(';');
            }
            var script = scriptBuilder.ToString();
            // Table creation and insertion share one connection but run as separate commands with
            // no transaction, so a failed insert can leave an empty history table behind.
            using (var connection = connectionCreator(databaseConnectionFactory))
            {
                connection.Open();
                if (createHistoryTable)
                {
                    var tableCreationCommand = connection.CreateCommand();
                    tableCreationCommand.CommandText = CreateMigrationsHistoryTable();
                    tableCreationCommand.ExecuteNonQuery();
                }
                var insertIntoHistoryCommand = connection.CreateCommand();
                insertIntoHistoryCommand.CommandText = script;
                insertIntoHistoryCommand.ExecuteNonQuery();
                connection.Close();
            }
        }

        /// <summary>
        /// Opens its own connection and returns the MigrationId of every row; InsertHistory calls
        /// it only after finding the table, since the SELECT fails when the table is absent.
        /// </summary>
        public List<string> GetExistingMigrationHistoryKeys(Func<IBaseDatabaseConnectionFactory, DbConnection> connectionCreator)
        {
            var keys = new List<string>();
            var query = "SELECT * FROM __EFMigrationsHistory";
            if (dbType == DatabaseType.PostgreSql)
            {
                query = "SELECT * FROM \"__EFMigrationsHistory\";";
            }
            using (var connection = connectionCreator(databaseConnectionFactory))
            {
                connection.Open();
                var updateCommand = connection.CreateCommand();
                updateCommand.CommandText = query;
                using (var reader = updateCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        keys.Add(reader["MigrationId"].ToString());
                    }
                }
                connection.Close();
            }
            return keys;
        }

        /// <summary>
        /// Returns the CREATE TABLE statement for the configured dialect; SQL Server and MySQL
        /// share NVARCHAR columns, and any other database type throws ArgumentException.
        /// </summary>
        internal string CreateMigrationsHistoryTable()
        {
            return dbType switch
            {
                DatabaseType.SqlServer or DatabaseType.MySql =>
                    "CREATE TABLE __EFMigrationsHistory (MigrationId NVARCHAR(150) PRIMARY KEY NOT NULL, ProductVersion NVARCHAR(32) NOT NULL)",
                DatabaseType.Sqlite =>
                    "CREATE TABLE __EFMigrationsHistory (MigrationId TEXT PRIMARY KEY NOT NULL, ProductVersion TEXT NOT NULL)",
                DatabaseType.PostgreSql =>
                    "CREATE TABLE \"__EFMigrationsHistory\" (\"MigrationId\" VARCHAR(150) PRIMARY KEY NOT NULL, \"ProductVersion\" VARCHAR(32) NOT NULL);",
                _ => throw new ArgumentException(nameof(dbType))
            };
        }
        
        private string GetEntityFrameworkVersion()
        {
            // The version of the assembly defining DbContext, in its four-part form, becomes the
            // ProductVersion of every inserted row.
            var assemblyVersion = typeof(DbContext).GetTypeInfo().Assembly.GetName().Version;
            if (assemblyVersion == null)
            {
                throw new NullReferenceException(nameof(assemblyVersion));
            }

            return assemblyVersion.ToString();
        }
    }
}

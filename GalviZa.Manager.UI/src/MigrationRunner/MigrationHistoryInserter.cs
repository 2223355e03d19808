/*
 * Marks Entity Framework migrations as already applied by writing their ids into the migrations
 * history table. InsertHistory lists the context's migrations and asks the schema service whether
 * a table named __EFMigrationsHistory exists. If it does, ids already recorded there are dropped.
 * The remaining ids go into one parameterized multi-row INSERT, and the table is created first
 * when it was absent. The database type is fixed once in the constructor and selects quoting and
 * column types throughout, while each method opens its own connection through the caller's
 * connectionCreator.
 */
using GalviZa.Manager.MigrationRunner.SchemaCheck;
using GalviZa.Manager.UI.Extensions;
using Microsoft.EntityFrameworkCore;
using System.Data.Common;
using System.Reflection;
using System.Text;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.Mappers;

namespace GalviZa.Manager.MigrationRunner
{
    public class MigrationHistoryInserter : IMigrationHistoryInserter
    {
        private readonly IDbSchemaService schemaService;
        private readonly IDatabaseConnectionFactory databaseConnectionFactory;
        /// <summary>
        /// Mapped once from the configured provider string; it decides identifier quoting, the
        /// trailing semicolon and the CREATE TABLE dialect for every statement this class builds.
        /// </summary>
        private readonly DatabaseType dbType;

        public MigrationHistoryInserter(IDbSchemaService schemaService,
            IDatabaseConnectionFactory databaseConnectionFactory,
            IAdminUIConfiguration adminUIConfiguration)
        {
            this.schemaService = schemaService ?? throw new ArgumentNullException(nameof(schemaService));
            this.databaseConnectionFactory = databaseConnectionFactory ?? throw new ArgumentNullException(nameof(databaseConnectionFactory));

            ArgumentNullException.ThrowIfNull(adminUIConfiguration, nameof(adminUIConfiguration));
            var dbDetail = adminUIConfiguration.TryGetDbProvider();
            dbType = DbProviderMapper.MapProviderStringToType(dbDetail);
        }

        public void InsertHistory(DbContext dbContext, MigrationType schemaType, Func<IDatabaseConnectionFactory, DbConnection> connectionCreator)
        {

            var allMigrations = dbContext.Database.GetMigrations().ToList();
            var connectionDetails = new DatabaseConnectionDetails(dbType, schemaType, connectionCreator);
            var tableSchemaInformations = schemaService.GenerateCurrentSchema(connectionDetails);
            // True when the schema is null or has no table whose lowercased name matches, so a
            // case difference in the table name still counts as existing. A blank database skips
            // filtering, because there is no table to read keys from.
            var blankDatabase = tableSchemaInformations?.All(x => x.Name.ToLower() != "__efmigrationshistory") ?? true;
            if (!blankDatabase)
            {
                var existingMigrationKeys = GetExistingMigrationHistoryKeys(connectionCreator);
                // A migration is dropped when its id contains any stored key as a substring, not
                // only when the id equals a stored key.
                allMigrations = allMigrations
                    .Where(x => !existingMigrationKeys.Any(x.Contains))
                    .ToList();
            }

            // With nothing left to record, no connection is opened and the history table is not
            // created even on a blank database.
            if (allMigrations.Any())
            {
                var efVersion = GetEntityFrameworkVersion();
                var sqlBegin = "INSERT INTO __EFMigrationsHistory (MigrationId, ProductVersion) VALUES ";
                if (dbType == DatabaseType.PostgreSql)
                {
                    sqlBegin = "INSERT INTO \"__EFMigrationsHistory\" (\"MigrationId\", \"ProductVersion\") VALUES ";
                }

                var sqlBuilder = new StringBuilder();
                var parameters = new List<(string Name, string Value)>();
                sqlBuilder.Append(sqlBegin);
                for (var i = 0; i < allMigrations.Count; i++)
                {
                    var addString = allMigrations.ElementAt(i);
                    // Only the last tuple omits the comma, so two migrations give "(@migrationId0,
                    // @productVersion0) ,(@migrationId1, @productVersion1) ". Every row shares the
                    // same product version value.
                    sqlBuilder.Append($"(@migrationId{i}, @productVersion{i}) {(i == allMigrations.Count() - 1 ? "" : ",")}");
                    parameters.Add(($"@migrationId{i}", addString));
                    parameters.Add(($"@productVersion{i}", efVersion));
                }

                if (dbType == DatabaseType.PostgreSql)
                {
                    sqlBuilder.Append(';');
                }

                var fullSql = sqlBuilder.ToString();

                using (var connection = connectionCreator.Invoke(databaseConnectionFactory))
                {
                    connection.Open();
                    // The table is created on the same open connection just before the insert, so
                    // the INSERT can target it.
                    if (blankDatabase)
                    {
                        var createCommand = connection.CreateCommand();
                        createCommand.CommandText = CreateMigrationsHistoryTable();
                        createCommand.ExecuteNonQuery();
                    }

                    var command = connection.CreateCommand();
                    command.CommandText = fullSql;
                    foreach (var (name, value) in parameters)
                    {
                        var parameter = command.CreateParameter();
                        parameter.ParameterName = name;
                        parameter.Value = value;
                        command.Parameters.Add(parameter);
                    }
                    command.ExecuteNonQuery();
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Returns the MigrationId of every row in the history table, in reader order. It assumes
        /// the table exists, and InsertHistory calls it only when the schema showed the table.
        /// </summary>
        public List<string> GetExistingMigrationHistoryKeys(Func<IDatabaseConnectionFactory, DbConnection> connectionCreator)
        {
            var returnList = new List<string>();
            var sql = "SELECT * FROM __EFMigrationsHistory";
            if (dbType == DatabaseType.PostgreSql)
            {
                sql = "SELECT * FROM \"__EFMigrationsHistory\";";
            }

            using (var connection = connectionCreator.Invoke(databaseConnectionFactory))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        returnList.Add(reader["MigrationId"].ToString());
                    }
                }

                connection.Close();
            }

            return returnList;
        }

        internal string CreateMigrationsHistoryTable()
        {
            // SQL Server and MySQL share one definition; PostgreSQL quotes its identifiers, and an
            // unlisted type throws.
            return dbType switch
            {
                DatabaseType.SqlServer or DatabaseType.MySql => "CREATE TABLE __EFMigrationsHistory (MigrationId NVARCHAR(150) PRIMARY KEY NOT NULL, ProductVersion NVARCHAR(32) NOT NULL)",
                DatabaseType.Sqlite => "CREATE TABLE __EFMigrationsHistory (MigrationId TEXT PRIMARY KEY NOT NULL, ProductVersion TEXT NOT NULL)",
                DatabaseType.PostgreSql => "CREATE TABLE \"__EFMigrationsHistory\" (\"MigrationId\" VARCHAR(150) PRIMARY KEY NOT NULL, \"ProductVersion\" VARCHAR(32) NOT NULL);",
                _ => throw new ArgumentException("dbType")
            };
        }

        /// <summary>
        /// Takes the assembly version of the EF Core library that defines DbContext and returns it
        /// as a four-part dotted string. It throws when that version is null.
        /// </summary>
        private string GetEntityFrameworkVersion()
        {
            var assemblyVersion = typeof(DbContext).GetTypeInfo().Assembly.GetName().Version;
            if (assemblyVersion == null)
            {
                throw new NullReferenceException(nameof(assemblyVersion));
            }

            return assemblyVersion.ToString();
        }
    }
}

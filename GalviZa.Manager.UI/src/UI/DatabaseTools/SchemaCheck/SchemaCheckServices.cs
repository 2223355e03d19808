using System.Data.Common;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;
using GalviZa.Manager.UI.DatabaseTools.MigrationRunner;
using GalviZa.Manager.UI.Extensions.DependencyInjection;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.UI.DatabaseTools.SchemaCheck
{
    /// <summary>
    /// What a schema check found: a store that migrations already manage, no store, a store whose
    /// tables and columns match the model, or one that does not (with what is missing).
    /// </summary>
    public class SchemaValidationResult : ISchemaValidationResult
    {
        public bool Exists { get; private init; }
        public bool IsValid { get; private init; }
        public IEnumerable<string> ErrorMessages { get; private init; }
        public string SchemaType { get; private init; }

        /// <summary>Migrations manage the store already, so migrating it goes ahead.</summary>
        public static SchemaValidationResult ContainsInitialMigration(MigrationType schemaType) =>
            new() { Exists = false, IsValid = true, SchemaType = schemaType.ToString() };

        /// <summary>
        /// Sets the same flags as ContainsInitialMigration, so either way a migration goes ahead.
        /// Only Invalid sets ErrorMessages; it is null in every other result.
        /// </summary>
        public static SchemaValidationResult DoesNotExist(MigrationType schemaType) =>
            new() { Exists = false, IsValid = true, SchemaType = schemaType.ToString() };

        public static SchemaValidationResult Valid(MigrationType schemaType) =>
            new() { Exists = true, IsValid = true, SchemaType = schemaType.ToString() };

        public static SchemaValidationResult Invalid(MigrationType schemaType, IEnumerable<string> errorMessages) =>
            new() { Exists = true, IsValid = false, SchemaType = schemaType.ToString(), ErrorMessages = errorMessages };
    }

    /// <summary>
    /// ConnectionCreator is required because DbSchemaService opens the database only through it,
    /// passing in its own connection factory.
    /// </summary>
    public class DatabaseConnectionDetails : IDatabaseConnectionDetails
    {
        public DatabaseConnectionDetails(DatabaseType provider, MigrationType schemaType, Func<IBaseDatabaseConnectionFactory, DbConnection> connectionCreator)
        {
            Provider = provider;
            SchemaType = schemaType;
            ConnectionCreator = connectionCreator ?? throw new ArgumentNullException(nameof(connectionCreator));
        }

        public DatabaseType Provider { get; }
        public MigrationType SchemaType { get; }
        public Func<IBaseDatabaseConnectionFactory, DbConnection> ConnectionCreator { get; }
    }

    /// <summary>
    /// The schema a store's model expects (tables and columns, in lower case), and the name of the
    /// store's first migration; the store's context comes from the subclass.
    /// </summary>
    public abstract class EfSchemaService : IEfSchemaService
    {
        protected abstract DbContext GetTargetDbContext(IDatabaseConnectionDetails dbDetails, IProvideMigrationDbContexts dbContextMap);

        public IEnumerable<TableSchemaInformation> GenerateSchema(IDatabaseConnectionDetails dbDetails, IProvideMigrationDbContexts dbContextMap)
        {
            ArgumentNullException.ThrowIfNull(dbDetails);
            ArgumentNullException.ThrowIfNull(dbContextMap);
            // A null context from the subclass becomes an error that names the schema type,
            // instead of a null reference further down.
            var context = GetTargetDbContext(dbDetails, dbContextMap) ?? throw new InvalidOperationException($"No context for {dbDetails.SchemaType}");

            // Entity types with no table name are skipped. Table and column names are lowered so
            // they compare directly with the database listing, which is lowered too. For example,
            // table "Clients" with "ClientId" becomes ("clients", ["clientid"]).
            return context.Model.GetEntityTypes()
                .Where(entity => entity.GetTableName() != null)
                .Select(entity => new TableSchemaInformation(entity.GetTableName().ToLower(),
                    entity.GetProperties().Select(property => new ColumnSchemaInformation(property.GetColumnName().ToLower())).ToList()))
                .ToList();
        }

        public string GetInitialMigrationForContext(IDatabaseConnectionDetails dbDetails, IProvideMigrationDbContexts dbContextMap,
            IDbContextInitialMigrationStaticMap initialMigrationMap)
        {
            ArgumentNullException.ThrowIfNull(dbDetails);
            ArgumentNullException.ThrowIfNull(dbContextMap);
            // SchemaChecker looks for the name returned here inside the applied migration ids.
            return initialMigrationMap.GetInitialMigrationForContext(GetTargetDbContext(dbDetails, dbContextMap));
        }
    }

    /// <summary>
    /// The schema the database holds (tables and columns, in lower case) and the migrations applied
    /// to the store, read over the store's own connection.
    /// </summary>
    public class DbSchemaService : IDbSchemaService
    {
        private readonly IBaseDatabaseConnectionFactory connectionFactory;
        private readonly IProvideMigrationDbContexts dbContextsMap;

        public DbSchemaService(IBaseDatabaseConnectionFactory connectionFactory, IProvideMigrationDbContexts dbContextsMap)
        {
            this.connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            this.dbContextsMap = dbContextsMap ?? throw new ArgumentNullException(nameof(dbContextsMap));
        }

        public IEnumerable<string> GetAppliedMigrations(IDatabaseConnectionDetails dbDetails)
        {
            ArgumentNullException.ThrowIfNull(dbDetails);
            var context = dbContextsMap.GetDbContext(dbDetails.SchemaType).GetFirstCtx();
            // A database that cannot be reached reports no applied migrations instead of throwing,
            // so the checker moves on to the table comparison.
            return context.Database.CanConnect() ? context.Database.GetAppliedMigrations().ToList() : new List<string>();
        }

        /// <summary>Null when the database cannot be opened.</summary>
        public IEnumerable<TableSchemaInformation> GenerateCurrentSchema(IDatabaseConnectionDetails dbDetails)
        {
            ArgumentNullException.ThrowIfNull(dbDetails);
            // The using disposes the connection on every path, including the early return when
            // Open fails.
            using var connection = dbDetails.ConnectionCreator(connectionFactory);
            try
            {
                connection.Open();
            }
            catch (Exception)
            {
                // Any failure to open gives null, not only a missing database. SchemaChecker
                // treats null as "does not exist".
                return null;
            }

            var columns = new List<(string Table, string Column)>();
            // Providers other than SQLite are recognised by the connection's type name, so this
            // code needs no reference to their assemblies. Each query lists only the connection's
            // current database or schema. Any unrecognised provider gets SCHEMA_NAME().
            using (var command = connection.CreateCommand())
            {
                // SQLite keeps no information schema: its tables are listed with their columns.
                command.CommandText = connection switch
                {
                    SqliteConnection => "SELECT m.name, p.name FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table'",
                    _ => "SELECT TABLE_NAME, COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = " + connection.GetType().Name switch
                    {
                        "MySqlConnection" => "DATABASE()",
                        "NpgsqlConnection" => "current_schema()",
                        _ => "SCHEMA_NAME()"
                    }
                };
                using var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // Names are lowered to match the lower-case names GenerateSchema produces.
                    columns.Add((reader.GetString(0).ToLower(), reader.GetString(1).ToLower()));
                }
            }

            // Rows are grouped per table. For example, rows (clients, id), (clients, clientid) and
            // (scopes, id) give clients with two columns and scopes with one. A database with no
            // tables gives an empty list, not null.
            return columns.GroupBy(column => column.Table)
                .Select(table => new TableSchemaInformation(table.Key, table.Select(column => new ColumnSchemaInformation(column.Column)).ToList()))
                .ToList();
        }
    }

    public class SchemaCheckerConfiguration : ISchemaCheckerConfiguration
    {
        /// <summary>
        /// All three values are copied once here, so later changes to the configuration object are
        /// not seen.
        /// </summary>
        public SchemaCheckerConfiguration(IAdminUIConfiguration configuration)
        {
            ArgumentNullException.ThrowIfNull(configuration);
            MigrationToRun = configuration.MigrationToRun;
            DbProvider = configuration.DbProvider;
            MigrationDbProvider = configuration.TryGetDbProvider();
        }

        public string MigrationToRun { get; }
        public string DbProvider { get; }
        public string MigrationDbProvider { get; }
    }
}

/*
 * Reads the live state of a database: which EF migrations have been applied, and which tables and
 * columns exist. GenerateCurrentSchema resolves the contexts for the connection details and tests
 * the connection. It then opens a provider-specific DbConnection from
 * CreateDbConnectionForProvider and hands it to GetSchema, which calls GetTableColumns once per
 * table over that same open connection. For MySQL both schema queries are narrowed by
 * PerformManualDataTableFiltering to rows of the connection's own database. Table and column names
 * come back lowercased, and a null schema means it could not be read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Npgsql;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using MySqlConnector;

namespace GalviZa.Manager.Api.MigrationRunner.SchemaCheck
{
    public class DbSchemaService : IDbSchemaService
    {
        private const string dbTablesKey = "Tables";
        private const string dbColumnsKey = "Columns";

        private IConnectionStringTester connectionStringTester;
        private IProvideMigrationDbContexts dbContextsMap;

        public DbSchemaService(IConnectionStringTester connectionStringTester, IProvideMigrationDbContexts dbContextsMap)
        {
            this.connectionStringTester = connectionStringTester ?? throw new ArgumentNullException(nameof(connectionStringTester));
            this.dbContextsMap = dbContextsMap ?? throw new ArgumentNullException(nameof(dbContextsMap));
        }

        public async Task<IEnumerable<string>> GetAppliedMigrations(IDatabaseConnectionDetails dbDetails)
        {
            if (dbDetails == null)
            {
                throw new ArgumentNullException(nameof(dbDetails));
            }

            var migrationsToReturn = new List<string>();
            var dbContexts = dbContextsMap.GetDbContext(dbDetails.Provider.ToString(), dbDetails.SchemaType, dbDetails.ConnectionString);

            // All() is also true for an empty context list, so having no contexts and having only
            // Duende contexts both end in this exception.
            if (dbContexts.Contexts.All(ctx => ctx.IsDuende))
            {
                throw new InvalidOperationException("Contexts");
            }

            // When at least one context is not Duende, the migrations of every context, Duende
            // ones included, are appended in context order with no removal of duplicates.
            foreach (var context in dbContexts.Contexts)
            {
                migrationsToReturn.AddRange(await context.DbContext.Database.GetAppliedMigrationsAsync());
            }
            
            return migrationsToReturn;
        }

        public IEnumerable<TableSchemaInformation> GenerateCurrentSchema(IDatabaseConnectionDetails dbDetails)
        {
            if (dbDetails == null)
            {
                throw new ArgumentNullException(nameof(dbDetails));
            }

            try
            {
                // Failures while resolving the contexts also fall under the outer catch and
                // surface as the same generic exception.
                var dbContextsForProvider = dbContextsMap.GetDbContext(dbDetails.Provider.ToString(), dbDetails.SchemaType, dbDetails.ConnectionString);
                var dbContext = dbContextsForProvider.GetFirstIdentityServer4DbContext();
                // Any exception from here down, except a failed connection test or Open, is
                // replaced by the generic "Cannot connect to database" and the original exception
                // is dropped. A database that cannot be reached yet counts as a missing schema.
                try
                {
                    connectionStringTester.TestConnectionString(dbContext);
                }
                catch (Exception)
                {
                    return null;
                }

                var dbConnection = CreateDbConnectionForProvider(dbDetails.Provider, dbDetails.ConnectionString);

                using (dbConnection)
                {
                    try
                    {
                        dbConnection.Open();
                    }
                    catch (Exception)
                    {
                        return null;
                    }

                    // GetSchema returns null if the table listing fails, and that null is passed
                    // straight back to the caller.
                    var retrievedSchema = GetSchema(dbConnection, dbDetails.Provider);
                    dbConnection.Close();

                    return retrievedSchema;
                }
            }
            catch (Exception)
            {
                throw new Exception("Cannot connect to database");
            }
        }

        public DbConnection CreateDbConnectionForProvider(DatabaseType databaseType, string connectionString)
        {
            // An empty string is rejected with ArgumentNullException, the same as null.
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException(nameof(connectionString));
            }

            // Returns an unopened connection; the caller owns it, opens it and disposes it, as
            // GenerateCurrentSchema does with its using block.
            switch (databaseType)
            {
                case DatabaseType.SqlServer:
                    var sqlServerConnection = new SqlConnection(connectionString);
                    return sqlServerConnection;
                case DatabaseType.MySql:
                    var mySqlConnection = new MySqlConnection(connectionString);
                    return mySqlConnection;
                case DatabaseType.PostgreSql:
                    var npgsqlConnection = new NpgsqlConnection(connectionString);
                    return npgsqlConnection;
                case DatabaseType.Sqlite:
                    var sqliteConnection = new SqliteConnection(connectionString);
                    return sqliteConnection;
                default:
                    throw new InvalidDatabaseTypeException(nameof(databaseType));
            }
        }

        public List<TableSchemaInformation> GetSchema(DbConnection dbConnection, DatabaseType dbType)
        {
            if (dbConnection == null)
            {
                throw new ArgumentNullException(nameof(dbConnection));
            }

            DataTable tablesSchema;

            // Only the table listing and the MySQL filter are guarded here; exceptions from
            // GetTableColumns below are not caught and propagate to the caller.
            try
            {
                tablesSchema = dbConnection.GetSchema(dbTablesKey);

                if (dbType == DatabaseType.MySql)
                {
                    // A null table name means only the database filter applies, keeping rows whose
                    // second column equals the connection's database name.
                    tablesSchema = PerformManualDataTableFiltering(null, dbConnection.Database, tablesSchema);
                }
            }
            catch (Exception)
            {
                return null;
            }

            var tableSchemaResults = new List<TableSchemaInformation>();
            // The table name is read from the third column of each row returned for "Tables".
            var tableNameIndex = 2;

            foreach (DataRow row in tablesSchema.Rows)
            {
                // A DBNull cell becomes an empty name, which GetTableColumns rejects with
                // ArgumentNullException.
                var tableName = row[tableNameIndex].ToString()?.ToLower();
                // One column query runs per table, so a database with 50 tables costs 51 schema
                // queries on the same open connection.
                tableSchemaResults.Add(new TableSchemaInformation(tableName, GetTableColumns(tableName, dbConnection, dbType)));
            }

            return tableSchemaResults;
        }

        public List<ColumnSchemaInformation> GetTableColumns(string tableName, DbConnection dbConnection, DatabaseType dbType)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException(nameof(tableName));
            }

            if (dbConnection == null)
            {
                throw new ArgumentNullException(nameof(dbConnection));
            }

            // Only the third restriction, the table name, is set; a null restriction leaves that
            // part unrestricted. The column name is then read from the fourth column of each row.
            var restrictions = new string[] {null, null, tableName, null};

            const int columnNameIndex = 3;
            var columnSchema = dbConnection.GetSchema(dbColumnsKey, restrictions);

            if (dbType == DatabaseType.MySql)
            {
                // Here both the database and the table name are matched, on the second and third
                // columns of each row.
                columnSchema = PerformManualDataTableFiltering(tableName, dbConnection.Database, columnSchema);
            }

            var columns = new List<ColumnSchemaInformation>();
            foreach (DataRow row in columnSchema.Rows)
            {
                var columnName = row[columnNameIndex].ToString()?.ToLower();
                columns.Add(new ColumnSchemaInformation(columnName));
            }

            return columns;
        }

        public DataTable PerformManualDataTableFiltering(string tableName, string databaseName, DataTable existingResults)
        {
            // An empty database name throws; inside GetSchema's try that becomes a null schema,
            // while from GetTableColumns it propagates.
            if (string.IsNullOrEmpty(databaseName))
            {
                throw new ArgumentNullException(nameof(databaseName));
            }

            if (existingResults == null)
            {
                throw new ArgumentNullException(nameof(existingResults));
            }

            // Rows are kept when their second column equals databaseName and, if a tableName is
            // given, their third column equals tableName, both ordinal and case-insensitive. For
            // example, rows ("def","galviza","clients") and ("def","other","clients") with
            // databaseName "GalviZa" and tableName "CLIENTS" keep only the first.
            var dataTableAsRow = existingResults.AsEnumerable();

            dataTableAsRow = dataTableAsRow.Where(schemaEntry => String.Compare(schemaEntry.ItemArray[1].ToString(), databaseName, StringComparison.OrdinalIgnoreCase) == 0);

            if (!string.IsNullOrEmpty(tableName))
            {
                dataTableAsRow = dataTableAsRow.Where(schemaEntry => String.Compare(schemaEntry.ItemArray[2].ToString(), tableName, StringComparison.OrdinalIgnoreCase) == 0);
            }

            // CopyToDataTable throws on an empty sequence, so no match instead returns a new
            // DataTable with no columns and no rows, which callers iterate as empty.
            if (dataTableAsRow.Any())
            {
                existingResults = dataTableAsRow.CopyToDataTable();
            }
            else
            {
                return new DataTable();
            }

            return existingResults;
        }
    }
}

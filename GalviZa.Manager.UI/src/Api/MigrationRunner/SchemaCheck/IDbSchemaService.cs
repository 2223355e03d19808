using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace GalviZa.Manager.Api.MigrationRunner.SchemaCheck;

public interface IDbSchemaService
{
    /// <summary>
    /// Reads the live table schema from the database for comparison.
    /// </summary>
    IEnumerable<TableSchemaInformation> GenerateCurrentSchema(IDatabaseConnectionDetails dbDetails);

    /// <summary>
    /// Get the history of applied migrations, for a specific database connection
    /// </summary>
    Task<IEnumerable<string>> GetAppliedMigrations(IDatabaseConnectionDetails dbDetails);

    /// <summary>
    /// Create a database connection  for specific provider
    /// </summary>
    DbConnection CreateDbConnectionForProvider(DatabaseType databaseType, string connectionString);
}

/*
 * Holds the provider, schema type and connection string that the schema checker and the history
 * inserter pass around, all read-only after construction.
 */
namespace GalviZa.Manager.Api.MigrationRunner.SchemaCheck;

public class DatabaseConnectionDetails : IDatabaseConnectionDetails
{
    public DatabaseType Provider { get; }
    public MigrationType SchemaType { get; }
    public string ConnectionString { get; }

    public DatabaseConnectionDetails(DatabaseType provider, MigrationType schemaType, string connectionString)
    {
        Provider = provider;
        SchemaType = schemaType;
        // A null connection string throws here, but an empty string is accepted.
        ConnectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
    }
}

/*
 * Bundles the provider, schema type and connection string that identify one database for schema
 * checks.
 */
namespace GalviZa.Manager.Api.MigrationRunner.SchemaCheck
{
    public interface IDatabaseConnectionDetails
    {
        DatabaseType Provider { get; }
        MigrationType SchemaType { get; }
        string ConnectionString { get; }
    }
}

/*
 * Builds the collection of DbContexts for a provider, schema type and connection string.
 */
using GalviZa.Manager.Api.Hosting;

namespace GalviZa.Manager.Api.MigrationRunner;

public interface IProvideMigrationDbContexts
{
    MigrationContextCollection GetDbContext(string provider, MigrationType schemaType, string connectionString);
}

/*
 * Picks the provider-specific context builder from a provider name string and returns the contexts
 * it added. GetDbContext replaces Collection with a new instance on every call before dispatching.
 * As a result, each Populate method starts from an empty collection, and each call returns a
 * different object.
 */
using GalviZa.Manager.Api.Hosting;

namespace GalviZa.Manager.Api.MigrationRunner
{
    public abstract class MigrationManagerBase : IProvideMigrationDbContexts
    {
        /// <summary>
        /// Shared between GetDbContext and the subclass Populate methods. It is null until
        /// GetDbContext first runs.
        /// </summary>
        protected MigrationContextCollection Collection;

        protected abstract void PopulateSqlServerDbContext(MigrationType schemaType, string connectionString);
        protected abstract void PopulateSqliteDbContext(MigrationType schemaType, string connectionString);
        protected abstract void PopulateMySqlDbContext(MigrationType schemaType, string connectionString);
        protected abstract void PopulatePostgreSqlDbContext(MigrationType schemaType, string connectionString);

        public MigrationContextCollection GetDbContext(string provider, MigrationType schemaType, string connectionString)
        {
            Collection = new MigrationContextCollection();
            if (string.Equals(provider, "SqlServer", StringComparison.OrdinalIgnoreCase))
            {
                PopulateSqlServerDbContext(schemaType, connectionString);
                return Collection;
            }

            if (string.Equals(provider, "Sqlite", StringComparison.OrdinalIgnoreCase))
            {
                PopulateSqliteDbContext(schemaType, connectionString);
                return Collection;
            }

            if (string.Equals(provider, "MySql", StringComparison.OrdinalIgnoreCase))
            {
                PopulateMySqlDbContext(schemaType, connectionString);
                return Collection;
            }

            if (string.Equals(provider, "PostgreSql", StringComparison.OrdinalIgnoreCase))
            {
                PopulatePostgreSqlDbContext(schemaType, connectionString);
                return Collection;
            }

            // Names are compared ignoring case, so "sqlserver" matches. Any other name, including
            // null, falls through to this exception, which has the name appended to its message.
            throw new Exception("Unsupported DbProvider: " + provider);
        }
    }
}

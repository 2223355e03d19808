using GalviZa.Manager.UI.Extensions;
using System.Data.Common;

namespace GalviZa.Manager.MigrationRunner
{
    /// <summary>
    /// Settings for one migration run: which schema, which provider, how to connect, and whether
    /// history rows are inserted instead of migrating.
    /// </summary>
    public class MigrationConfiguration
    {
        public MigrationType MigrationType { get; }

        public string DbProvider { get; }

        /// <summary>
        /// Called with the connection factory each time a connection is needed; every call is
        /// expected to return a new connection the caller disposes.
        /// </summary>
        public Func<IDatabaseConnectionFactory, DbConnection> ConnectionCreator { get; }

        /// <summary>
        /// If true, will add a row to the '__EFMigrationsHistory' table to tell EF the migration has already been applied
        /// </summary>
        public bool InsertMigrationHistory { get; }

        public MigrationConfiguration(MigrationType migrationType, string dbProvider, Func<IDatabaseConnectionFactory, DbConnection> connectionCreator, bool insertMigrationHistory)
        {
            this.MigrationType = migrationType;
            this.DbProvider = dbProvider;
            this.ConnectionCreator = connectionCreator;
            this.InsertMigrationHistory = insertMigrationHistory;
        }
    }
}

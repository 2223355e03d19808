/*
 * Immutable description of one migration request, built by AdminUIMigrationBuilder and read by the
 * migration runner. The constructor stores its arguments without validation, so null values pass
 * through unchanged.
 */
using System;
using System.Data.Common;
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;

namespace GalviZa.Manager.UI.DatabaseTools.MigrationRunner
{
    public class MigrationConfiguration
    {
        public MigrationType MigrationType { get; }
        public string DbProvider { get; }
        /// <summary>
        /// Called with the connection factory to produce a new connection on each use; the history
        /// inserter disposes every connection it gets this way.
        /// </summary>
        public Func<IBaseDatabaseConnectionFactory, DbConnection> ConnectionCreator { get; }
        public bool InsertMigrationHistory { get; }
        
        public MigrationConfiguration(MigrationType migrationType, string dbProvider, Func<IBaseDatabaseConnectionFactory, DbConnection> connectionCreator, 
            bool insertMigrationHistory)
        {
            MigrationType = migrationType;
            DbProvider = dbProvider;
            ConnectionCreator = connectionCreator;
            InsertMigrationHistory = insertMigrationHistory;
        }
    }
}

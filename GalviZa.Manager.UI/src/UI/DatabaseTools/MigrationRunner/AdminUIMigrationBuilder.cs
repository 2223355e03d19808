/*
 * Collects migration requests through chained AddMigration calls and runs them in insertion order
 * when RunMigrations is called, handing each to the runner with start and completion logging. The
 * first failure stops the remaining migrations. The exception is logged and reported through the
 * process exit code rather than rethrown, so callers must check Environment.ExitCode.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;

namespace GalviZa.Manager.UI.DatabaseTools.MigrationRunner
{
    public class AdminUIMigrationBuilder : IAdminUIMigrationBuilder
    {
        private readonly List<MigrationConfiguration> migrations;
        private readonly IAdminUIMigrationRunner runner;
        private readonly IMigrationConsoleRunnerLogger logger;

        public AdminUIMigrationBuilder(IAdminUIMigrationRunner runner, IMigrationConsoleRunnerLogger logger)
        {
            migrations = new List<MigrationConfiguration>();
            this.runner = runner ?? throw new ArgumentNullException(nameof(runner));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public IAdminUIMigrationBuilder AddMigration(MigrationType migrationType, string dbProvider,
            Func<IBaseDatabaseConnectionFactory, DbConnection> connectionCreator, bool? insertMigrationHistory)
        {
            // A null insertMigrationHistory is stored as false, so history rows are written only
            // when the caller passes true.
            migrations.Add(new MigrationConfiguration(migrationType, dbProvider, connectionCreator,
                insertMigrationHistory ?? false));
            return this;
        }

        public void RunMigrations()
        {
            Console.WriteLine("Migrations to Run: {0}", migrations.Count);

            try
            {
                // One-based, so the logger reports progress such as 2 of 3 for the second of three
                // migrations.
                int index = 1;
                foreach (var migration in migrations)
                {
                    logger.LogStart(migration.MigrationType.ToString(), index, migrations.Count);
                    runner.RunMigration(migration);
                    logger.LogComplete(migration.MigrationType.ToString());
                    index++;
                }
            }
            catch (Exception e)
            {
                logger.LogHelp();
                logger.LogException(e.Message);
                logger.LogException(e.StackTrace);
                // Set only on failure; migrations that completed before the failing one stay
                // applied.
                Environment.ExitCode = 500;
            }
        }
    }
}

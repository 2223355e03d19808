/*
 * Collects database migration settings in the order they are added, then runs them one at a time
 * through the injected runner, logging each start with its position and the total, and each
 * completion. The first exception stops the remaining migrations and is logged with help text,
 * message and stack trace instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.Api.MigrationRunner
{
    public class AdminUIMigrationBuilder : IAdminUIMigrationBuilder
    {
        private readonly List<MigrationConfiguration> migrations;
        private readonly IAdminUIMigrationRunner runner;
        private readonly IConsoleRunnerLogger logger;

        public AdminUIMigrationBuilder(IAdminUIMigrationRunner runner, IConsoleRunnerLogger logger)
        {
            this.migrations = new List<MigrationConfiguration>();
            this.runner = runner ?? throw new ArgumentNullException(nameof(runner));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// A null insertMigrationHistory is stored as false; returning this lets calls be chained.
        /// </summary>
        public IAdminUIMigrationBuilder AddMigration(MigrationType migrationType, string dbProvider, string connectionString, bool? insertMigrationHistory)
        {
            migrations.Add(new MigrationConfiguration(migrationType, dbProvider, connectionString, insertMigrationHistory ?? false));
            return this;
        }

        public async Task RunMigrations()
        {
            try
            {
                // Position is one-based, so the second of three logs as 2 of 3.
                var count = 1;
                foreach (var migration in migrations)
                {
                    logger.LogStart(migration.MigrationType.ToString(), count, migrations.Count);
                    await runner.RunMigration(migration);
                    logger.LogComplete(migration.MigrationType.ToString());
                    count++;
                }
            }
            catch (Exception ex)
            {
                logger.LogHelp();
                logger.LogException(ex.Message);
                logger.LogException(ex.StackTrace);
            }
        }
    }
}

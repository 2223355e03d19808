/*
 * Queues migrations through chained AddMigration calls, then executes them together with
 * RunMigrations.
 */
using System.Threading.Tasks;

namespace GalviZa.Manager.Api.MigrationRunner
{
    public interface IAdminUIMigrationBuilder
    {
        /// <summary>
        /// Returns the builder itself so further migrations can be added in one chain.
        /// </summary>
        IAdminUIMigrationBuilder AddMigration(MigrationType migrationType, string dbProvider, string connectionString,
            bool? insertMigrationHistory);
        Task RunMigrations();
    }
}

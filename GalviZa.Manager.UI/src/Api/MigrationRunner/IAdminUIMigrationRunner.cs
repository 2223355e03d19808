/*
 * Runs a single migration, described by a MigrationConfiguration, asynchronously.
 */
using System.Threading.Tasks;

namespace GalviZa.Manager.Api.MigrationRunner
{
    public interface IAdminUIMigrationRunner
    {
        Task RunMigration(MigrationConfiguration migration);
    }
}

/*
 * Runs a single migration described by a MigrationConfiguration.
 */
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.UI.DatabaseTools.MigrationRunner;

public interface IAdminUIMigrationRunner
{
    void RunMigration(MigrationConfiguration migration);
}

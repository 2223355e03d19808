/*
 * Fluent builder in which AddMigration returns the builder so calls can chain, and RunMigrations
 * ends the chain.
 */
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;
using System;
using System.Data.Common;

namespace GalviZa.Manager.UI.DatabaseTools.MigrationRunner;

public interface IAdminUIMigrationBuilder
{
    /// <summary>
    /// insertMigrationHistory is nullable, so a caller may leave that choice unset rather than true
    /// or false.
    /// </summary>
    IAdminUIMigrationBuilder AddMigration(MigrationType migrationType, string dbProvider, Func<IBaseDatabaseConnectionFactory, DbConnection> connectionCreator, bool? insertMigrationHistory);

    void RunMigrations();
}

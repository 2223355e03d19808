/*
 * Handles migration history through a connection that the caller's connectionCreator delegate
 * builds from a connection factory.
 */
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace GalviZa.Manager.UI.DatabaseTools.MigrationRunner;

public interface IMigrationHistoryInserter
{
    /// <summary>
    /// Needs the DbContext, the schema type and the connection creator, and returns nothing.
    /// </summary>
    void InsertHistory(DbContext dbContext, MigrationType schemaType, Func<IBaseDatabaseConnectionFactory, DbConnection> connectionCreator);
    /// <summary>
    /// Needs only the connection creator, and returns the existing history keys as a list of
    /// strings.
    /// </summary>
    List<string> GetExistingMigrationHistoryKeys(Func<IBaseDatabaseConnectionFactory, DbConnection> connectionCreator);
}

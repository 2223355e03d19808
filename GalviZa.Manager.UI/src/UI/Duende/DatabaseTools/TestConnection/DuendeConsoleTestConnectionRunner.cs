/*
 * Sets up the Duende console connection test. It replaces the base runner's dbContexts with five
 * named DbContext instances, one for each connection, each built from options the injected factory
 * creates for that connection.
 */
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.UI.Configurations.Migrations;
using GalviZa.Manager.UI.DatabaseTools.TestConnection;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace GalviZa.Manager.UI.Duende.DatabaseTools.TestConnection;

public class DuendeConsoleTestConnectionRunner : ConsoleTestConnectionRunner
{
    public DuendeConsoleTestConnectionRunner(IConnectionTester connectionTester, ITestConnectionConsoleRunnerLogger logger,
        IMigrationDbContextOptionsFactory<DbContext> migrationDbContextOptions)
        : base(connectionTester, logger, migrationDbContextOptions)
    {
        // This replaces any value the base constructor assigned. Each key names a connection, and
        // the collection initializer would throw on a duplicate key.
        dbContexts = new Dictionary<string, DbContext>
        {
            {
                "identity connection", new DbContext(migrationDbContextOptions
                    .Create(factory => factory.CreateIdentityConnection(true)))
            },
            {
                "identity server connection", new DbContext(migrationDbContextOptions
                    .Create(factory => (factory as IDuendeDbConnectionFactory)?.CreateIdentityServerConnection(true)))
            },
            {
                "data protection connection", new DbContext(migrationDbContextOptions
                    .Create(factory => factory.CreateDataProtectionConnection(true)))
            },
            {
                "audit records connection", new DbContext(migrationDbContextOptions
                    .Create(factory => (factory as IDuendeDbConnectionFactory)?.CreateAuditRecordsConnection(true)))
            },
            {
                "operational connection", new DbContext(migrationDbContextOptions
                    .Create(factory => (factory as IDuendeDbConnectionFactory)?.CreateOperationalConnection(true)))
            }
        };
    }
}

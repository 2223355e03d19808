/*
 * Tests database connectivity for each named DbContext in turn and logs the start, completion or
 * failure of each test. Callers must fill dbContexts before calling Run, and one failing context
 * does not stop the remaining ones.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.MigrationRunner;
using GalviZa.Manager.UI.Configurations.Migrations;
using GalviZa.Manager.UI.DatabaseTools.TestConnection;


namespace GalviZa.Manager.UI.Duende.DatabaseTools.TestConnection;

public class ConsoleTestConnectionRunner :
    GalviZa.Manager.MigrationRunner.ConsoleRunner, IConsoleTestConnectionRunner
{
    private readonly IConnectionTester connectionTester;
    private readonly ITestConnectionConsoleRunnerLogger logger;
    private readonly IMigrationDbContextOptionsFactory<DbContext> migrationDbContextOptions;

    /// <summary>
    /// Keyed by the name shown in the log messages; the constructor leaves it null, so it must be
    /// assigned before Run.
    /// </summary>
    public Dictionary<string, DbContext> dbContexts;

    public ConsoleTestConnectionRunner(
        IConnectionTester connectionTester,
        ITestConnectionConsoleRunnerLogger logger,
        IMigrationDbContextOptionsFactory<DbContext> migrationDbContextOptions)
    {
        this.connectionTester = connectionTester ?? throw new ArgumentNullException(nameof(connectionTester));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.migrationDbContextOptions = migrationDbContextOptions ?? throw new ArgumentNullException(nameof(migrationDbContextOptions));
    }

    public override void Run(IAdminUIConfiguration config)
    {
        // Counts successful tests only, so with three contexts where the second fails the start
        // messages read 1/3, 2/3, 2/3.
        var count = 0;
        foreach (var dbContext in dbContexts)
        {
            // A failure logs help text, the message and the stack trace, then continues with the
            // next context.
            try
            {
                logger.LogStart(dbContext.Key, count + 1, dbContexts.Count);
                connectionTester.TestConnection(dbContext.Value);
                logger.LogComplete(dbContext.Key);
                count++;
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

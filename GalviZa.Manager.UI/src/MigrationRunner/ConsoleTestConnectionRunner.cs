/*
 * Checks that each of five database connections can be reached. It builds a plain DbContext per
 * connection from options made with a connection-creating delegate, then tests them one by one,
 * logging a start and a completion per step. A failure is logged with help text, message and stack
 * trace, and the loop moves on to the next connection.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.Hosting;
using GalviZa.Manager.UI.Extensions;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.MigrationRunner;

public class ConsoleTestConnectionRunner : ConsoleRunner, IConsoleTestConnectionRunner
{
    private readonly IConnectionTester connectionTester;
    private readonly ITestConnectionConsoleRunnerLogger logger;
    private readonly IMigrationDbContextOptionsFactory<DbContext> migrationDbContextOptions;

    public ConsoleTestConnectionRunner(IConnectionTester connectionTester, ITestConnectionConsoleRunnerLogger logger, IMigrationDbContextOptionsFactory<DbContext> migrationDbContextOptions)
    {
        this.connectionTester = connectionTester ?? throw new ArgumentNullException(nameof(connectionTester));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.migrationDbContextOptions = migrationDbContextOptions ?? throw new ArgumentNullException(nameof(migrationDbContextOptions));
    }

    public override void Run(IAdminUIConfiguration config)
    {
        var migrationDbContexts = new Dictionary<string, DbContext>
        {
            {"identity connection", new DbContext(migrationDbContextOptions.Create(factory => factory.CreateIdentityConnection(true))) },
            {"identity server connection", new DbContext(migrationDbContextOptions.Create(factory => factory.CreateIdentityServerConnection(true))) },
            {"data protection connection", new DbContext(migrationDbContextOptions.Create(factory => factory.CreateDataProtectionConnection(true))) },
            {"audit records connection", new DbContext(migrationDbContextOptions.Create(factory => factory.CreateAuditRecordsConnection(true))) },
            {"operational connection", new DbContext(migrationDbContextOptions.Create(factory => factory.CreateOperationalConnection(true))) }
        };

        // Counts only successful tests, so after a failure the step number repeats: if the second
        // connection fails, the third is logged as step 2 of 5.
        var stepCount = 0;

        foreach (var dbContext in migrationDbContexts)
        {
            try
            {
                logger.LogStart(dbContext.Key, stepCount + 1, migrationDbContexts.Count);
                connectionTester.TestConnection(dbContext.Value);

                logger.LogComplete(dbContext.Key);
                stepCount++;
            }
            catch (Exception e)
            {
                logger.LogHelp();
                logger.LogException(e.Message);
                logger.LogException(e.StackTrace);
            }
        }
    }
}

/*
 * Checks from the console that each configured connection string can reach its database. Run reads
 * the provider and the connection strings from configuration and prints help when there are none.
 * Otherwise it builds Configuration contexts for each string and hands the first IdentityServer4
 * context to the tester. Start, completion or the exception are reported through the console
 * logger.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.Api.Hosting;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;

namespace GalviZa.Manager.Api.MigrationRunner
{
    public class ConsoleTestConnectionRunner : ConsoleRunner
    {
        private readonly IProvideMigrationDbContexts dbContextMap;
        private readonly IConnectionStringTester connectionStringTester;
        private readonly IConsoleRunnerLogger connectionStringLogger;

        /// <summary>
        /// Default wiring used when nothing is injected: the Duende context map, the real tester
        /// and the console logger.
        /// </summary>
        public ConsoleTestConnectionRunner()
            : this (new DuendeMigrationDbContextStaticMap(), new ConnectionStringTester(), new TestConnectionStringConsoleLogger())
        {
        }

        public ConsoleTestConnectionRunner(IProvideMigrationDbContexts dbContextMap, IConnectionStringTester connectionStringTester, IConsoleRunnerLogger connectionStringLogger)
        {
            this.dbContextMap = dbContextMap ?? throw new ArgumentNullException(nameof(dbContextMap));
            this.connectionStringTester = connectionStringTester ?? throw new ArgumentNullException(nameof(connectionStringTester));
            this.connectionStringLogger = connectionStringLogger ?? throw new ArgumentNullException(nameof(connectionStringLogger));
        }

        public override Task Run(IConfiguration config)
        {
            // MigrationDbProvider wins, and DbProvider is the fallback when it is absent.
            var dbProvider = config.GetValue<string>("MigrationDbProvider", config.GetValue<string>("DbProvider"));
            var connectionStrings = GetConnectionStrings(config);

            if (connectionStrings.Count < 1)
            {
                Help("GalviZa.Manager.Api.Resources.testConnectionStringHelp.txt");
                return Task.CompletedTask;
            }

            for (var i = 0; i < connectionStrings.Count; i++)
            {
                var connectionString = connectionStrings[i];
                // Contexts are built outside the try block, so an exception raised while creating
                // them is not logged here and ends Run before later strings are tested.
                var contexts = dbContextMap.GetDbContext(dbProvider, MigrationType.Configuration, connectionString);

                try
                {
                    // i + 1 gives a 1-based position, so the second of three strings is reported
                    // as 2 with a total of 3.
                    connectionStringLogger.LogStart(connectionString, i + 1, connectionStrings.Count);
                    connectionStringTester.TestConnectionString(contexts.GetFirstIdentityServer4DbContext());
                    connectionStringLogger.LogComplete(connectionString);
                }
                catch (Exception e)
                {
                    // A failure is logged and the loop moves on, so one bad string does not stop
                    // the remaining tests.
                    connectionStringLogger.LogHelp();
                    connectionStringLogger.LogException(e.Message);
                    connectionStringLogger.LogException(e.StackTrace);
                }
            }
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private List<string> GetConnectionStrings(IConfiguration config)
        {
            // A non-blank MigrationConnectionString replaces all five named keys.
            var dynamicConnectionString = config.GetValue<string>("MigrationConnectionString");
            if (!string.IsNullOrWhiteSpace(dynamicConnectionString))
            {
                return new List<string> { dynamicConnectionString };
            }

            var connectionStrings = new List<string>
            {
                config.GetValue<string>("IdentityConnectionString", null),
                config.GetValue<string>("IdentityServerConnectionString", null),
                config.GetValue<string>("OperationalConnectionString", null),
                config.GetValue<string>("AuditRecordsConnectionString", null),
                config.GetValue<string>("DataProtectionConnectionString", null)
            };

            // Distinct runs before blanks are dropped and compares strings exactly. With Identity
            // and IdentityServer set to the same value and the rest unset, Distinct leaves that
            // value plus one null, and the filter leaves one string to test.
            return connectionStrings.Distinct().Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
        }
    }
}

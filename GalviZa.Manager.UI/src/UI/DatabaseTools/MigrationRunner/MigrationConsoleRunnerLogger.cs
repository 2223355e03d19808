/*
 * Supplies the fixed start, completion and help text for migration runs by overriding phrase
 * properties of the inherited console runner logger; it adds no other behaviour.
 */
using GalviZa.Manager.UI.DatabaseTools.MigrationRunner;
using GalviZa.Manager.UI.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.UI.DatabaseTools.MigrationRunner
{
    /// <summary>
    /// Derives from the shared console logger and also implements the migration-specific logger
    /// interface, so code typed against that interface gets these phrases.
    /// </summary>
    public class MigrationConsoleRunnerLogger : ConsoleRunnerLogger, IMigrationConsoleRunnerLogger
    {
        public override string StartPhrase => "Started migration";
        public override string CompletePhrase => "Completed migration";
        
        /// <summary>
        /// Four literals are joined, each ending in a newline and the first starting with one, so
        /// the help text is set apart from surrounding output.
        /// </summary>
        public override string HelpPhrase =>
            "\nIt looks like this migration couldn't run. This could be for a few reasons:\n" +
            "Please ensure that the database is reachable and the user you're running the migrations from has the correct permissions. \n" +
            "If you're trying to integrate with an existing IdentityServer or ASP.NET Identity database please follow this guide to use our migrations https://docs.example/articles/migrate-your-identityserver-solution-to-use-adminui \n" +
            "If you've done all the above please contact support@vendor.example with your stack trace and we'd be more than happy to help.\n";
    }
}

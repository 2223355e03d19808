/*
 * Reports console migration progress: the start and completion of each migration, help text,
 * exceptions and history insertion.
 */
namespace GalviZa.Manager.Api.MigrationRunner
{
    public interface IConsoleRunnerLogger
    {
        /// <summary>
        /// Takes the migration name with count and total values for progress output.
        /// </summary>
        void LogStart(string migration, int count, int total);
        void LogComplete(string migration);
        void LogHelp();
        void LogException(string exceptionMessage);
        void LogMigrationInsertion(string schemaType);
    }
}

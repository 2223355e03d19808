/*
 * Reports progress for console migrations: each start with its count and total, each completion,
 * help text, exception messages and migration-history insertion per schema type.
 */
namespace GalviZa.Manager.UI.DatabaseTools;

public interface IConsoleRunnerLogger
{
    void LogStart(string migration, int count, int total);
    void LogComplete(string migration);
    void LogHelp();
    void LogException(string exceptionMessage);
    void LogMigrationInsertion(string schemaType);
}

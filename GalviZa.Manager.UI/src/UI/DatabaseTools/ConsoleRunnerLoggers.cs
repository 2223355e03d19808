using GalviZa.Manager.UI.DatabaseTools.MigrationRunner;

namespace GalviZa.Manager.UI.DatabaseTools.MigrationRunner
{
    /// <summary>
    /// Writes a console runner's progress to the console; each runner names its own phrases.
    /// </summary>
    public abstract class ConsoleRunnerLogger : IConsoleRunnerLogger
    {
        public abstract string StartPhrase { get; }
        public abstract string CompletePhrase { get; }
        public abstract string HelpPhrase { get; }

        /// <summary>
        /// count is this migration's position within total, so the third of five migrations prints
        /// as "(3/5)".
        /// </summary>
        public void LogStart(string migration, int count, int total) => Console.WriteLine($"{StartPhrase}: {migration} ({count}/{total})");

        public void LogComplete(string migration) => Console.WriteLine($"{CompletePhrase}: {migration}");

        public void LogHelp() => Console.WriteLine(HelpPhrase);

        /// <summary>
        /// Exceptions go to standard error, so they can be separated from the progress lines on
        /// standard output.
        /// </summary>
        public void LogException(string exceptionMessage) => Console.Error.WriteLine(exceptionMessage);

        /// <summary>
        /// This wording is fixed and does not use the runner's own phrases.
        /// </summary>
        public void LogMigrationInsertion(string schemaType) => Console.WriteLine($"Completed {schemaType} migration history insertion");
    }

    /// <summary>
    /// Empty marker interfaces; each one gives a runner its own injectable logger type over the
    /// shared base.
    /// </summary>
    public interface IMigrationConsoleRunnerLogger : IConsoleRunnerLogger
    {
    }
}

namespace GalviZa.Manager.UI.DatabaseTools.TestConnection
{
    public interface ITestConnectionConsoleRunnerLogger : IConsoleRunnerLogger
    {
    }

    public class TestConnectionConsoleLogger : ConsoleRunnerLogger, ITestConnectionConsoleRunnerLogger
    {
        public override string StartPhrase => "Testing connection to";
        public override string CompletePhrase => "Successfully connected to";
        public override string HelpPhrase => "Failed to connect to the database. Please ensure that the database is reachable and the connection details are correct.";
    }
}

namespace GalviZa.Manager.UI.DatabaseTools.SchemaCheck
{
    public interface ISchemaCheckConsoleRunnerLogger : IConsoleRunnerLogger
    {
    }

    public class SchemaCheckConsoleLogger : ConsoleRunnerLogger, ISchemaCheckConsoleRunnerLogger
    {
        public override string StartPhrase => "Connection established, checking schema";
        public override string CompletePhrase => "No issues found with schema";
        public override string HelpPhrase => "Schema check failed";
    }
}

/*
 * Writes progress and help messages for the console runners. Each subclass supplies the wording
 * for its start, completion and help text, and the base class fixes the format. LogStart,
 * LogComplete and LogHelp all go through Log to standard output. LogException writes to standard
 * error instead, and LogMigrationInsertion prints a fixed sentence that ignores the subclass
 * phrases.
 */
using System;

namespace GalviZa.Manager.Api.MigrationRunner
{
    public abstract class ConsoleRunnerLogger : IConsoleRunnerLogger
    {
        /// <summary>
        /// Prints the phrase, the context and a progress fraction, and count and total are not
        /// checked. For example, MigrationConsoleRunnerLogger.LogStart("Identity", 2, 5) prints
        /// "Started migration: Identity (2/5)".
        /// </summary>
        public void LogStart(string context, int count, int total)
        {
            Log($"{StartPhrase}: {context} ({count}/{total})");
        }

        public void LogComplete(string value)
        {
            Log($"{CompletePhrase}: {value}");
        }

        public void LogHelp()
        {
            Log(HelpPhrase);
        }
        
        internal void Log(string message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Writes to standard error, not standard output, so redirected progress lines stay
        /// separate from exception text.
        /// </summary>
        public void LogException(string exceptionMessage)
        {
            Console.Error.WriteLine(exceptionMessage);
        }

        public void LogMigrationInsertion(string schemaType)
        {
            Console.WriteLine("Completed " + schemaType + " migration history insertion");
        }
        /// <summary>
        /// Each concrete logger must supply all three strings, and they are read again on every
        /// logging call.
        /// </summary>
        public abstract string StartPhrase { get; }
        public abstract string CompletePhrase { get; }
        public abstract string HelpPhrase { get;  }
    }
    
    public class MigrationConsoleRunnerLogger : ConsoleRunnerLogger
    {
        public override string StartPhrase => "Started migration";
        public override string CompletePhrase => "Completed migration";
        /// <summary>
        /// This is a verbatim string, so its leading and trailing line breaks are printed as part
        /// of the help output.
        /// </summary>
        public override string HelpPhrase => @"
It looks like this migration couldn't run. This could be for a few reasons:
Please ensure that the database is reachable and the user you're running the migrations from has the correct permissions. 
If you're trying to integrate with an existing IdentityServer or ASP.NET Identity database please follow this guide to use our migrations https://www.vendor.example/articles/migrate-your-solution 
If you've done all the above please contact support@vendor.example with your stack trace and we'd be more than happy to help.
";
    }

    public class TestConnectionStringConsoleLogger : ConsoleRunnerLogger
    {
        public override string StartPhrase => "Testing connection to";
        public override string CompletePhrase => "Successfully connected to";
        public override string HelpPhrase => @"
Failed to connect to the database. This could be for a few reasons:
Please ensure that the database is reachable and the user details you're trying to connect with are correct 
";
    }
    
    public class SchemaCheckConsoleLogger : ConsoleRunnerLogger
    {
        public override string StartPhrase => "Connection established, checking schema";
        public override string CompletePhrase => "No issues found with schema";
        public override string HelpPhrase => "Schema check failed";
    }
    
}

namespace GalviZa.Manager.MigrationRunner;

/// <summary>The console runner that -migrate starts (CliProcessRunner.RunMigrations).</summary>
public interface IMigrationConsoleRunner : IConsoleRunner
{
}

/// <summary>The console runner that -schema starts (CliProcessRunner.RunSchemaCheck).</summary>
public interface ICheckSchemaConsoleRunner : IConsoleRunner
{
}

/// <summary>The console runner that -test starts (CliProcessRunner.TestDbConnection).</summary>
public interface IConsoleTestConnectionRunner : IConsoleRunner
{
}

/*
 * Read-only migration settings: provider, connection string, migration to run, the control flag,
 * and a timeout in seconds.
 */
namespace GalviZa.Manager.BusinessLogic.Configuration;

public interface IAdminUIMigrationSettings
{
    string MigrationDbProvider { get; }
    string MigrationConnectionString { get; }
    string MigrationToRun { get; }
    bool TakeControlOfMigrations { get; }
    int TimeOutLengthInSeconds { get; }
}

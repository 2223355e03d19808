/*
 * Internal write-only setters for the migration values of IAdminUIMigrationSettings, plus
 * LicenseKey and DisableBootstrap.
 */
namespace GalviZa.Manager.BusinessLogic.Configuration;

internal interface IAdminUISetConfiguration
{
    string MigrationDbProvider { set; }
    string MigrationConnectionString { set; }
    string MigrationToRun { set; }
    bool TakeControlOfMigrations { set; }
    int TimeOutLengthInSeconds { set; }
    string LicenseKey { set; }
    bool DisableBootstrap { set; }
}

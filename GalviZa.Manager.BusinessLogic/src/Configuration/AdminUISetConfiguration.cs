/*
 * Exposes write-only setters that forward each value straight into a wrapped
 * AdminUIConfigurationShared, letting callers change migration, license and bootstrap settings
 * after construction without reading the rest.
 */
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;

namespace GalviZa.Manager.BusinessLogic.Configuration;

internal class AdminUISetConfiguration : IAdminUISetConfiguration
{
    private readonly AdminUIConfigurationShared configuration;

    /// <summary>
    /// Writes land on the wrapped instance itself, so every holder of that configuration sees them,
    /// including a later Validate call.
    /// </summary>
    public AdminUISetConfiguration(AdminUIConfigurationShared configuration)
    {
        this.configuration = configuration ??
                                         throw new ArgumentNullException(nameof(configuration));
    }
    public string MigrationDbProvider { set => configuration.MigrationDbProvider = value; }

    public string MigrationConnectionString { set => configuration.MigrationConnectionString = value; }

    public string MigrationToRun { set => configuration.MigrationToRun = value; }
    public bool TakeControlOfMigrations { set => configuration.TakeControlOfMigrations = value; }
    public int TimeOutLengthInSeconds { set => configuration.TimeOutLengthInSeconds = value; }

    public string LicenseKey { set => configuration.LicenseKey = value; }
    public bool DisableBootstrap { set  => configuration.DisableBootstrap = value; }
}

/*
 * Carries the migration settings that AdminUIConfigurationShared copies in its constructor, either
 * set by hand after the parameterless constructor or read from an IConfiguration.
 */
using Microsoft.Extensions.Configuration;

namespace GalviZa.Manager.BusinessLogic.Configuration;

public class AdminUIMigrationSettings : IAdminUIMigrationSettings
{
    public AdminUIMigrationSettings()
    {
    }

    public AdminUIMigrationSettings(IConfiguration configuration)
    {
        if (configuration == null)
        {
            throw new ArgumentNullException(nameof(configuration));
        }
        // Keys are the property names; an absent TakeControlOfMigrations reads as false, an absent
        // TimeOutLengthInSeconds as 0, and absent string keys stay null.
        MigrationDbProvider = configuration.GetValue<string>(nameof(MigrationDbProvider));
        MigrationConnectionString = configuration.GetValue<string>(nameof(MigrationConnectionString));
        MigrationToRun = configuration.GetValue<string>(nameof(MigrationToRun));
        TakeControlOfMigrations = configuration.GetValue(nameof(TakeControlOfMigrations), false);
        TimeOutLengthInSeconds = configuration.GetValue(nameof(TimeOutLengthInSeconds), 0);
    }

    public string MigrationDbProvider { get; set; }

    public string MigrationConnectionString { get; set; }

    public string MigrationToRun { get; set; }
    public bool TakeControlOfMigrations { get; set; }
    public int TimeOutLengthInSeconds { get; set; }
}

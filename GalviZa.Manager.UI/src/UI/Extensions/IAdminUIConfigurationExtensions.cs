using GalviZa.Manager.BusinessLogic.Configuration;

namespace GalviZa.Manager.UI.Extensions;

public static class IAdminUIConfigurationExtensions
{
    /// Try to get Db Provider from Migration Configuration otherwise defaults to DbProvider Setting.
    public static string TryGetDbProvider(this IAdminUIConfiguration config)
    {
        // A whitespace-only MigrationDbProvider counts as unset, so DbProvider is returned
        // instead.
        if (string.IsNullOrWhiteSpace(config.MigrationDbProvider))
        {
            return config.DbProvider;
        }

        return config.MigrationDbProvider;
    }
}

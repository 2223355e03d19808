/*
 * Picks the database provider and prefers MigrationDbProvider; if that is null, empty or
 * whitespace, DbProvider is returned, and that value may itself be null.
 */
using GalviZa.Manager.BusinessLogic.Configuration;

namespace GalviZa.Manager.UI.Extensions.DependencyInjection;

public static class IAdminUIConfigurationExtensions
{
    public static string? TryGetDbProvider(this IAdminUIConfiguration config)
    {
        return String.IsNullOrWhiteSpace(config.MigrationDbProvider)
            ? config.DbProvider
            : config.MigrationDbProvider;
    }
}

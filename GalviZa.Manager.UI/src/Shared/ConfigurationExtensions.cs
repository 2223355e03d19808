using Microsoft.Extensions.Configuration;

namespace GalviZa.Shared.Extensions;

public static class ConfigurationExtensions
{
    /// <summary>
    /// The PostgreSQL connection string stored under the key. The data protection, audit and
    /// operational keys fall back to IdentityServerConnectionString when they are not set, as the
    /// console's settings do.
    /// </summary>
    public static string ResolvePostgreSqlConnectionString(this IConfiguration configuration, string key)
    {
        var connectionString = configuration[key];
        return string.IsNullOrWhiteSpace(connectionString) ? configuration["IdentityServerConnectionString"] : connectionString;
    }
}

/*
 * Turns a provider name into a DatabaseType by comparing it, ordinal and case-insensitive, with
 * the names of four enum members.
 */
using System;

namespace GalviZa.Manager.Api.Mappers;

public static class DbProviderMapper
{
    public static DatabaseType MapProviderStringToType(this string requestedProvider)
    {
        if (String.Equals(requestedProvider, nameof(DatabaseType.SqlServer), StringComparison.OrdinalIgnoreCase))
        {
            return DatabaseType.SqlServer;
        }

        if (String.Equals(requestedProvider, nameof(DatabaseType.Sqlite), StringComparison.OrdinalIgnoreCase))
        {
            return DatabaseType.Sqlite;
        }

        if (String.Equals(requestedProvider, nameof(DatabaseType.MySql), StringComparison.OrdinalIgnoreCase))
        {
            return DatabaseType.MySql;
        }

        if (String.Equals(requestedProvider, nameof(DatabaseType.PostgreSql), StringComparison.OrdinalIgnoreCase))
        {
            return DatabaseType.PostgreSql;
        }

        // Any other text ends here, including null or a near name such as "Postgres"; "postgresql"
        // would instead have matched PostgreSql.
        throw new Exception("Unsupported DbProvider: " + requestedProvider);
    }
}

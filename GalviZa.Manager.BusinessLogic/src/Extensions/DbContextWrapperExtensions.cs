/*
 * Checks whether named tables exist in the database behind an IDbContextWrapper. It does this by
 * running a raw COUNT query against the provider's catalogue and comparing the count with the
 * number of requested names. The provider name picks both the SQL text and the result row type.
 * ContainsTables picks the row type and compares the count. ContainsTablesBase builds and runs the
 * query. The public methods supply fixed lists of table names.
 */
using System.Collections.Generic;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Wrappers;

namespace GalviZa.Manager.BusinessLogic.Extensions;

/// <summary>
/// Row shape for the count query on SQL Server and MySQL, where the column keeps its "Count" alias.
/// </summary>
public class SqlServerAndMySqlResult
{
    public int Count { get; set; }
}

/// <summary>
/// PostgreSQL folds the unquoted alias Count to lower case, so this row type uses a lower-case
/// property. ContainsTables also uses it for Sqlite.
/// </summary>
public class PostgreSqlResult
{
    public int count { get; set; }
}

public static class DbContextWrapperExtensions
{
    #region TablesCountQueries
    /// <summary>
    /// The {0} slot is filled by ContainsTablesBase. Sqlite gets a quoted, comma-separated list for
    /// IN, and the others get TABLE_NAME predicates joined by OR. The MySQL query also limits rows
    /// to the current database's schema.
    /// </summary>
    private const string TablesCountQuerySqlite = "SELECT COUNT(*) AS Count FROM sqlite_master WHERE type = 'table' AND name IN ({0})";
    private const string TablesCountQueryMySql = "SELECT COUNT(*) as Count FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA LIKE DATABASE() AND ({0})";
    private const string TablesCountQuerySqlServerAndPostgreSql = "SELECT COUNT(TABLE_NAME) as Count FROM INFORMATION_SCHEMA.TABLES WHERE ({0})";
    #endregion TablesCountQueries

    /// <summary>
    /// Reads names[0] before the loop, so at least one name is needed. For ["A","B"], Sqlite gets
    /// "'A', 'B'" and the other providers get "TABLE_NAME = 'A' OR TABLE_NAME = 'B'". Each loop
    /// starts at 0 but skips index 0, because that name is already in the seed string.
    /// </summary>
    private static TResult ContainsTablesBase<TResult>(this IDbContextWrapper dbContextWrapper, IList<string> names)
    {
        if ((dbContextWrapper.ProviderName ?? string.Empty).Contains("Sqlite"))
        {
            string sqliteTableValues = "'" + names[0] + "'";
            for (int i = 0; i < names.Count; i++)
            {
                if (i != 0)
                {
                    sqliteTableValues += $", '{names[i]}'";
                }
            }

            return dbContextWrapper.SqlQueryRaw<TResult>(string.Format(TablesCountQuerySqlite, sqliteTableValues)).FirstOrDefault();
        }

        string reaplyString = "TABLE_NAME = '" + names[0] + "'";
        for (int i = 0; i < names.Count; i++)
        {
            if (i != 0)
            {
                reaplyString += $" OR TABLE_NAME = '{names[i]}'";
            }
        }

        // Any provider name that contains neither "Sqlite" nor "MySql" falls through to the SQL
        // Server and PostgreSQL query.
        var query = (dbContextWrapper.ProviderName ?? string.Empty).Contains("MySql") ?
            TablesCountQueryMySql : TablesCountQuerySqlServerAndPostgreSql;

        return dbContextWrapper.SqlQueryRaw<TResult>(string.Format(query, reaplyString)).FirstOrDefault();
    }

    private static bool ContainsTables(this IDbContextWrapper dbContextWrapper, IList<string> names)
    {
        if((dbContextWrapper.ProviderName ?? string.Empty).Contains("PostgreSQL") ||
            (dbContextWrapper.ProviderName ?? string.Empty).Contains("Sqlite"))
        {
            var result = dbContextWrapper.ContainsTablesBase<PostgreSqlResult>(names);
            // True only when the count from the catalogue equals the number of requested names.
            return result.count == names.Count;
        }
        else
        {
            var result = dbContextWrapper.ContainsTablesBase<SqlServerAndMySqlResult>(names);
            return result.Count == names.Count;
        }
    }

    public static bool ContainsSamlTables(this IDbContextWrapper dbContextWrapper)
    {
        return dbContextWrapper.ContainsTables(new List<string>
        {
            "ServiceProviders",
            "ServiceProviderArtifactResolutionServices",
            "ServiceProviderSingleLogoutServices",
            "ServiceProviderAssertionConsumerServices",
            "ServiceProviderClaimMappings",
            "ServiceProviderSignCertificates"
        });
    }

    public static bool ContainsConfigEntriesTable(this IDbContextWrapper dbContextWrapper)
    {
        return dbContextWrapper.ContainsTables(new List<string>
        {
            "ConfigurationEntries"
        });
    }
}

/*
 * Turns a database "missing table" error into a help message. Three generated regexes capture the
 * table name from SQL Server, PostgreSQL and MySQL error text. MissingTableMessage takes such a
 * match together with the identity platform and picks which documentation help to append.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Extensions;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Text.RegularExpressions;

namespace GalviZa.Manager.BusinessLogic.Exceptions;

internal partial class MissingTableErrors
{
    /// <summary>
    /// Table names compared case-insensitively by MissingTableMessage; a match selects the FAQ help
    /// instead of the migrations help.
    /// </summary>
    private static readonly string[] GalviZaTables =
    {
        "AspNetClaimTypes",
        "EnumClaimTypeAllowedValues",
    };

    [GeneratedRegex(@"Invalid object name '(?<tableName>.+)'\.")]
    internal static partial Regex SqlServerInvalidObjectMessageRegex();

    [GeneratedRegex(@"relation ""(?<tableName>.+)"" does not exist")] // Postgre 
    internal static partial Regex PostgrSqlInvalidObjectMessageRegex();

    /// <summary>
    /// The greedy prefix keeps only the text after the last dot, so "Table 'db.AspNetClaimTypes'
    /// doesn't exist" captures AspNetClaimTypes.
    /// </summary>
    [GeneratedRegex(@"Table '.+\.(?<tableName>.+)' doesn't exist")]
    internal static partial Regex MySqlInvalidObjectMessageRegex();

    internal static string MissingTableMessage(SupportedIdentityPlatforms identityPlatforms, Match match)
    {
        var missingTable = match.Groups["tableName"].Value;
        // Example: the SQL Server text "Invalid object name 'aspnetclaimtypes'." captures
        // aspnetclaimtypes, which matches the list ignoring case and gets the FAQ help. A table
        // such as Users gets the migrations help instead.
        var idOrUser = Array.Exists(GalviZaTables, t => 0 == string.Compare(t, missingTable, StringComparison.OrdinalIgnoreCase)) ?
            identityPlatforms.DocumentationHelpMessage("/FAQs/FAQs#i-receive-a-missing-aspnetclaimtypes-or-enumclaimtypeallowedvalues-table-error-message")
            :
            identityPlatforms.DocumentationHelpMessage("/Migrations/Migrations_Help");

        return $"Missing table '{missingTable}'. {idOrUser}";
    }
}

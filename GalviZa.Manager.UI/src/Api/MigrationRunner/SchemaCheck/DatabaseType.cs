/*
 * Database providers known to schema checking, with SqlServer as the zero default.
 */
namespace GalviZa.Manager.Api.MigrationRunner.SchemaCheck;

public enum DatabaseType
{
    SqlServer,
    Sqlite,
    MySql,
    PostgreSql
}

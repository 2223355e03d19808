/*
 * Lists the four database engines: SQL Server, SQLite, MySQL and PostgreSQL.
 */
namespace GalviZa.Manager;

public enum DatabaseType
{
    SqlServer,
    Sqlite,
    MySql,
    PostgreSql
}

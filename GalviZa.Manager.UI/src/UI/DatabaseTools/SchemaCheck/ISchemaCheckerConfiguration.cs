/*
 * Exposes read-only settings: the migration to run and two database provider names.
 */
namespace GalviZa.Manager.UI.DatabaseTools.SchemaCheck;

public interface ISchemaCheckerConfiguration
{
    string MigrationToRun { get; }
    string DbProvider { get; }
    string MigrationDbProvider { get; }
}

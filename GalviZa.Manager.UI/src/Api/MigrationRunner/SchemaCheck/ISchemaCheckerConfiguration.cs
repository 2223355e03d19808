/*
 * Configuration for schema checking: the migration to run, a connection string for each database,
 * and provider names.
 */
namespace GalviZa.Manager.Api.MigrationRunner.SchemaCheck
{
    public interface ISchemaCheckerConfiguration
    {
        string MigrationToRun { get; }
        string MigrationConnectionString { get; }
        string IdentityConnectionString { get; }
        string IdentityServerConnectionString { get; }
        string OperationalConnectionString { get; }
        string AuditRecordsConnectionString { get; }
        string DataProtectionConnectionString { get; }
        /// <summary>
        /// MigrationDbProvider and DbProvider are read separately, so the migration database
        /// provider is set on its own.
        /// </summary>
        string MigrationDbProvider { get; }
        string DbProvider { get; }
    }
}

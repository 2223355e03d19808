/*
 * Reads migration settings once from IConfiguration when constructed, and the get-only properties
 * never change afterwards. Keys that are absent give null, except where a fallback applies.
 */
using Microsoft.Extensions.Configuration;

namespace GalviZa.Manager.Api.MigrationRunner.SchemaCheck
{
    public class SchemaCheckerConfiguration : ISchemaCheckerConfiguration
    {
        public SchemaCheckerConfiguration(IConfiguration configuration)
        {
            MigrationToRun = configuration.GetValue<string>("MigrationToRun");
            MigrationConnectionString = configuration.GetValue<string>("MigrationConnectionString");
            IdentityConnectionString = configuration.GetValue<string>("IdentityConnectionString");
            IdentityServerConnectionString = configuration.GetValue<string>("IdentityServerConnectionString");
            // The operational, audit records and data protection connection strings each fall back
            // to IdentityServerConnectionString when their own key is absent, so one identity
            // server database can serve all three.
            OperationalConnectionString = configuration.GetValue<string>("OperationalConnectionString", configuration.GetValue<string>("IdentityServerConnectionString"));
            AuditRecordsConnectionString = configuration.GetValue<string>("AuditRecordsConnectionString", configuration.GetValue<string>("IdentityServerConnectionString"));
            DataProtectionConnectionString = configuration.GetValue<string>("DataProtectionConnectionString", configuration.GetValue<string>("IdentityServerConnectionString"));
            DbProvider = configuration.GetValue<string>("DbProvider");
            // MigrationDbProvider falls back to DbProvider, so migrations use the main provider
            // unless a separate one is configured.
            MigrationDbProvider = configuration.GetValue<string>("MigrationDbProvider", configuration.GetValue<string>("DbProvider"));
        }

        public string MigrationToRun { get; }
        public string MigrationConnectionString { get; }
        public string IdentityConnectionString { get; }
        public string IdentityServerConnectionString { get; }
        public string OperationalConnectionString { get; }
        public string AuditRecordsConnectionString { get; }
        public string DataProtectionConnectionString { get; }
        public string MigrationDbProvider { get; }
        public string DbProvider { get; }
    }
}

/*
 * Builds EF Core DbContextOptions for one context type during migration runs. The provider name
 * comes from TryGetDbProvider, so a migration provider overrides DbProvider when set. The
 * connection comes from a caller-supplied delegate applied to the injected connection factory.
 * Migrations are always looked up in the UI assembly named below, not in the context's own
 * assembly.
 */
using System;
using Microsoft.EntityFrameworkCore;
using GalviZa.Manager.BusinessLogic.Configuration;

namespace GalviZa.Manager.UI.Extensions
{
    public class MigrationDbContextOptionsFactory<TContext> : IMigrationDbContextOptionsFactory<TContext>
        where TContext : DbContext
    {
        private readonly IAdminUIConfiguration adminUIConfiguration;
        private readonly IDatabaseConnectionFactory databaseConnectionFactory;
        private static readonly string MigrationAssembly = "GalviZa.Manager.UI";

        public MigrationDbContextOptionsFactory(
            IAdminUIConfiguration adminUIConfiguration,
            IDatabaseConnectionFactory databaseConnectionFactory)
        {
            this.adminUIConfiguration = adminUIConfiguration ?? throw new System.ArgumentNullException(nameof(adminUIConfiguration));
            this.databaseConnectionFactory = databaseConnectionFactory ?? throw new System.ArgumentNullException(nameof(databaseConnectionFactory));
        }

        /// <summary>
        /// getConnection is called once, and only inside a matched provider branch. An unknown
        /// provider throws before any connection is requested.
        /// </summary>
        public DbContextOptions<TContext> Create(Func<IDatabaseConnectionFactory, System.Data.Common.DbConnection> getConnection)
        {
            var builder = new DbContextOptionsBuilder<TContext>();

            switch (adminUIConfiguration.TryGetDbProvider())
            {
                case "SqlServer":
                    builder.UseSqlServer(getConnection(databaseConnectionFactory), options =>
                        options.MigrationsAssembly(MigrationAssembly));
                    break;

                case "Sqlite":
                    builder.UseSqlite(getConnection(databaseConnectionFactory), options =>
                        options.MigrationsAssembly(MigrationAssembly));
                    break;

                case "MySql":
                    // A fixed server version means SQL is generated for MySQL 5.6.49 without
                    // asking the server for its version.
                    builder.UseMySql(getConnection(databaseConnectionFactory),
                        new MySqlServerVersion(new Version(5, 6, 49)), options =>
                            options.MigrationsAssembly(MigrationAssembly));
                    break;

                // Both spellings select Npgsql, matching the connection factory's accepted names.
                case "PostreSql":
                case "PostgreSql":
                    builder.UseNpgsql(getConnection(databaseConnectionFactory), options =>
                        {
                            options.MigrationsAssembly(MigrationAssembly);
                            // SQL generation targets PostgreSQL 9.5 behaviour.
                            options.SetPostgresVersion(new Version(9, 5));
                        });
                    break;

                default:
                    throw new NotImplementedException($"Database Provider for {adminUIConfiguration.DbProvider} not supported.");
            }

            return builder.Options;
        }
    }
}

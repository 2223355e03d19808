/*
 * Builds WS-Federation configuration contexts for migrations, one type for each database provider.
 * The base type takes its options from an options factory and, like the Duende configuration
 * contexts, pulls the IdentityServer connection, so these tables go into the same database. Unlike
 * them, it passes no store options object, because this base constructor takes only the context
 * options.
 */
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.UI.Configurations.Migrations;
using Microsoft.EntityFrameworkCore;
using Cydetra.WsFederation.EntityFramework.DbContexts;

namespace GalviZa.Manager.UI.IdentityServer.Configuration.Migrations
{
    public class MigrateWsFederationConfigurationDbContext : WsFederationConfigurationDbContext
    {
        /// <summary>
        /// When the factory handed to the callback is not an IDuendeDbConnectionFactory, the lambda
        /// yields null instead of a connection.
        /// </summary>
        public MigrateWsFederationConfigurationDbContext(IMigrationDbContextOptionsFactory<WsFederationConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory.Create(factory => (factory as IDuendeDbConnectionFactory)?.CreateIdentityServerConnection(true)))
        {
        }
    }

    public class SqlServerWsFederationConfigurationDbContext : MigrateWsFederationConfigurationDbContext
    {
        public SqlServerWsFederationConfigurationDbContext(IMigrationDbContextOptionsFactory<WsFederationConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }
    }

    public class SqliteWsFederationConfigurationDbContext : MigrateWsFederationConfigurationDbContext
    {
        public SqliteWsFederationConfigurationDbContext(IMigrationDbContextOptionsFactory<WsFederationConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }
    }

    public class MySqlWsFederationConfigurationDbContext : MigrateWsFederationConfigurationDbContext
    {
        public MySqlWsFederationConfigurationDbContext(IMigrationDbContextOptionsFactory<WsFederationConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }
    }

    public class PostgreSqlWsFederationConfigurationDbContext : MigrateWsFederationConfigurationDbContext
    {
        public PostgreSqlWsFederationConfigurationDbContext(IMigrationDbContextOptionsFactory<WsFederationConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {

        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // Switches generated keys to PostgreSQL serial columns, after the base has configured
            // the WS-Federation entities.
            modelBuilder.UseSerialColumns();
        }
    }
}

/*
 * Builds configuration-store database contexts for running migrations, taking their options from a
 * migration options factory rather than from the app's normal setup. The base class asks that
 * factory for options and passes a callback that gets the IdentityServer connection from the
 * factory, then leaves the Duende store options at their defaults. Each database provider has its
 * own empty subclass, because EF Core ties migrations to a context type; only the PostgreSQL type
 * changes the model.
 */
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.UI.Configurations.Migrations;
using Microsoft.EntityFrameworkCore;
using Duende.IdentityServer.EntityFramework.DbContexts;
using Duende.IdentityServer.EntityFramework.Options;

namespace GalviZa.Manager.UI.IdentityServer.Configuration.Migrations
{
    public class MigrateDuendeConfigurationDbContext : DuendeConfigurationDbContext
    {
        public MigrateDuendeConfigurationDbContext(IMigrationDbContextOptionsFactory<ConfigurationDbContext> migrationDbContextOptionsFactory)
            : base(migrationDbContextOptionsFactory.Create(factory => (factory as IDuendeDbConnectionFactory)?.CreateIdentityServerConnection(true)), new ConfigurationStoreOptions())
        {

        }
    }

    public class DuendeSqlServerConfigurationDbContext : MigrateDuendeConfigurationDbContext
    {
        public DuendeSqlServerConfigurationDbContext(IMigrationDbContextOptionsFactory<ConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }
    }

    public class DuendeSqliteConfigurationDbContext : MigrateDuendeConfigurationDbContext
    {
        public DuendeSqliteConfigurationDbContext(IMigrationDbContextOptionsFactory<ConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }
    }

    public class DuendeMySqlConfigurationDbContext : MigrateDuendeConfigurationDbContext
    {
        public DuendeMySqlConfigurationDbContext(IMigrationDbContextOptionsFactory<ConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }
    }

    public class DuendePostgreSqlConfigurationDbContext : MigrateDuendeConfigurationDbContext
    {
        public DuendePostgreSqlConfigurationDbContext(IMigrationDbContextOptionsFactory<ConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {

        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // Runs after the base has built the model, so that model's generated keys default to
            // PostgreSQL serial columns instead of identity columns.
            modelBuilder.UseSerialColumns();
        }
    }
}

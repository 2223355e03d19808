/*
 * Builds the extended configuration-store contexts that migrations run against, with one type for
 * each database provider. Their options come from an options factory that is typed on
 * DuendeExtendedConfigurationDbContext itself, not on a Duende context. The base type makes the
 * lambda that draws the IdentityServer connection from an IDuendeDbConnectionFactory, so each
 * subclass only forwards its factory. Because it uses the same connection call as the plain
 * configuration contexts, both sets of tables are migrated into that one database.
 */
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.UI.Configurations.Migrations;
using Microsoft.EntityFrameworkCore;
using Duende.IdentityServer.EntityFramework.Options;

namespace GalviZa.Manager.UI.IdentityServer.Configuration.Migrations
{
    public class MigrateDuendeExtendedConfigurationDbContext : DuendeExtendedConfigurationDbContext
    {
        public MigrateDuendeExtendedConfigurationDbContext(IMigrationDbContextOptionsFactory<DuendeExtendedConfigurationDbContext> migrationDbContextOptionsFactory)
            : base(migrationDbContextOptionsFactory.Create(factory => (factory as IDuendeDbConnectionFactory)?.CreateIdentityServerConnection(true)), new ConfigurationStoreOptions())
        {

        }
    }

    public class DuendeSqlServerExtendedConfigurationDbContext : MigrateDuendeExtendedConfigurationDbContext
    {
        public DuendeSqlServerExtendedConfigurationDbContext(IMigrationDbContextOptionsFactory<DuendeExtendedConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }
    }

    public class DuendeSqliteExtendedConfigurationDbContext : MigrateDuendeExtendedConfigurationDbContext
    {
        public DuendeSqliteExtendedConfigurationDbContext(IMigrationDbContextOptionsFactory<DuendeExtendedConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }
    }

    public class DuendeMySqlExtendedConfigurationDbContext : MigrateDuendeExtendedConfigurationDbContext
    {
        public DuendeMySqlExtendedConfigurationDbContext(IMigrationDbContextOptionsFactory<DuendeExtendedConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }
    }

    public class DuendePostgreSqlExtendedConfigurationDbContext : MigrateDuendeExtendedConfigurationDbContext
    {
        public DuendePostgreSqlExtendedConfigurationDbContext(IMigrationDbContextOptionsFactory<DuendeExtendedConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {

        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // Model-wide setting for PostgreSQL only; applied after base configuration so it
            // covers every entity the base model defines.
            modelBuilder.UseSerialColumns();
        }
    }
}

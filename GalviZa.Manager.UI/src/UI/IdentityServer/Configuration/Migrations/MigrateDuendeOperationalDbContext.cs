/*
 * Builds the operational (persisted grant) contexts used for migrations, one subclass per database
 * provider. Unlike the configuration contexts, the base type asks the connection factory for the
 * operational connection. This lets grant data sit in a separate database from configuration data.
 * Options come from a factory typed on PersistedGrantDbContext, and OperationalStoreOptions is
 * left at its defaults.
 */
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.UI.Configurations.Migrations;
using Microsoft.EntityFrameworkCore;
using Duende.IdentityServer.EntityFramework.DbContexts;
using Duende.IdentityServer.EntityFramework.Options;

namespace GalviZa.Manager.UI.IdentityServer.Configuration.Migrations
{
    public class MigrateDuendeOperationalDbContext : DuendePersistedGrantDbContext
    {

        /// <summary>
        /// The cast gives null when the factory is not an IDuendeDbConnectionFactory, and the
        /// lambda then returns null instead of a connection.
        /// </summary>
        public MigrateDuendeOperationalDbContext(IMigrationDbContextOptionsFactory<PersistedGrantDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory.Create(factory => (factory as IDuendeDbConnectionFactory)?.CreateOperationalConnection(true)), new OperationalStoreOptions())
        {
        }
    }

    public class DuendeSqlServerOperationalDbContext : MigrateDuendeOperationalDbContext
    {

        public DuendeSqlServerOperationalDbContext(IMigrationDbContextOptionsFactory<PersistedGrantDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {

        }
    }

    public class DuendeSqliteOperationalDbContext : MigrateDuendeOperationalDbContext
    {

        public DuendeSqliteOperationalDbContext(IMigrationDbContextOptionsFactory<PersistedGrantDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {

        }
    }

    public class DuendeMySqlOperationalDbContext : MigrateDuendeOperationalDbContext
    {

        public DuendeMySqlOperationalDbContext(IMigrationDbContextOptionsFactory<PersistedGrantDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {

        }
    }

    public class DuendePostgreSqlOperationalDbContext : MigrateDuendeOperationalDbContext
    {

        public DuendePostgreSqlOperationalDbContext(IMigrationDbContextOptionsFactory<PersistedGrantDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {

        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // Gives PostgreSQL serial key columns; the base model must be built first so the
            // setting reaches all its entities.
            modelBuilder.UseSerialColumns();
        }
    }
}

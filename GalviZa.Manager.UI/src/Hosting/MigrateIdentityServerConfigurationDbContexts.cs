/*
 * Defines the IdentityServer configuration contexts that migrations run against. The base type
 * derives from ConfigurationDbContext and builds its options through the injected migration
 * options factory, using the IdentityServer connection and default store options. Each
 * per-provider subclass only forwards that factory, and the PostgreSQL one also switches generated
 * keys to serial columns.
 */
namespace GalviZa.Manager.Hosting
{
    using IdentityServer4.EntityFramework.DbContexts;
    using IdentityServer4.EntityFramework.Options;
    using Microsoft.EntityFrameworkCore;
    using UI.Extensions;

    public class MigrateIdentityServerConfigurationDbContext : ConfigurationDbContext
    {
        /// <summary>
        /// The options factory invokes the lambda to choose the connection. The new
        /// ConfigurationStoreOptions keeps the store's default table settings.
        /// </summary>
        public MigrateIdentityServerConfigurationDbContext(IMigrationDbContextOptionsFactory<ConfigurationDbContext> migrationDbContextOptionsFactory) 
            : base(
                migrationDbContextOptionsFactory.Create(factory => factory.CreateIdentityServerConnection(true)),
                new ConfigurationStoreOptions())
        {
        }
    }

    /// <summary>
    /// EF Core binds migrations to a context type, so each provider gets its own type, even though
    /// the constructor is identical.
    /// </summary>
    public class IdentityServerSqlServerConfigurationDbContext : MigrateIdentityServerConfigurationDbContext
    {
        public IdentityServerSqlServerConfigurationDbContext(IMigrationDbContextOptionsFactory<ConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }
    }

    public class IdentityServerSqliteConfigurationDbContext : MigrateIdentityServerConfigurationDbContext
    {
        public IdentityServerSqliteConfigurationDbContext(IMigrationDbContextOptionsFactory<ConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }
    }

    public class IdentityServerMySqlConfigurationDbContext : MigrateIdentityServerConfigurationDbContext
    {
        public IdentityServerMySqlConfigurationDbContext(IMigrationDbContextOptionsFactory<ConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }
    }

    public class IdentityServerPostgreSqlConfigurationDbContext : MigrateIdentityServerConfigurationDbContext
    {
        public IdentityServerPostgreSqlConfigurationDbContext(IMigrationDbContextOptionsFactory<ConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }

        /// <summary>
        /// The base model is built first, and then Npgsql is told to use serial columns for
        /// generated keys instead of identity columns.
        /// </summary>
        protected override void OnModelCreating(Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            modelBuilder.UseSerialColumns();
        }
    }
}

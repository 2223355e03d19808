/*
 * Defines the extended IdentityServer configuration contexts that migrations run against. The base
 * derives from IdentityServerExtendedConfigurationDbContext and, like the standard configuration
 * contexts, builds its options from the IdentityServer connection with default
 * ConfigurationStoreOptions. The provider subclasses only forward the options factory, and the
 * PostgreSQL one also switches key generation to serial columns.
 */
namespace GalviZa.Manager.Hosting
{
    using BusinessLogic.Logic.IdentityServer;
    using IdentityServer4.EntityFramework.Options;
    using Microsoft.EntityFrameworkCore;
    using UI.Extensions;

    public class MigrateIdentityServerExtendedConfigurationDbContext : IdentityServerExtendedConfigurationDbContext
    {
        /// <summary>
        /// The options factory here is typed for IdentityServerExtendedConfigurationDbContext, so
        /// these options are built apart from the ConfigurationDbContext ones, although both call
        /// CreateIdentityServerConnection(true).
        /// </summary>
        public MigrateIdentityServerExtendedConfigurationDbContext(IMigrationDbContextOptionsFactory<IdentityServerExtendedConfigurationDbContext> migrationDbContextOptionsFactory) 
            : base(
                migrationDbContextOptionsFactory.Create(factory => factory.CreateIdentityServerConnection(true)),
                new ConfigurationStoreOptions())
        {
        }
    }

    /// <summary>
    /// This type only forwards the factory. A distinct class per provider lets each provider carry
    /// its own EF Core migration set.
    /// </summary>
    public class IdentityServerSqlServerExtendedConfigurationDbContext : MigrateIdentityServerExtendedConfigurationDbContext
    {
        public IdentityServerSqlServerExtendedConfigurationDbContext(IMigrationDbContextOptionsFactory<IdentityServerExtendedConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }
    }

    public class IdentityServerSqliteExtendedConfigurationDbContext : MigrateIdentityServerExtendedConfigurationDbContext
    {
        public IdentityServerSqliteExtendedConfigurationDbContext(IMigrationDbContextOptionsFactory<IdentityServerExtendedConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }
    }

    public class IdentityServerMySqlExtendedConfigurationDbContext : MigrateIdentityServerExtendedConfigurationDbContext
    {
        public IdentityServerMySqlExtendedConfigurationDbContext(IMigrationDbContextOptionsFactory<IdentityServerExtendedConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }
    }

    public class IdentityServerPostgreSqlExtendedConfigurationDbContext : MigrateIdentityServerExtendedConfigurationDbContext
    {
        public IdentityServerPostgreSqlExtendedConfigurationDbContext(IMigrationDbContextOptionsFactory<IdentityServerExtendedConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }

        /// <summary>
        /// The base model is applied before UseSerialColumns so that the serial default covers the
        /// entities the base configured.
        /// </summary>
        protected override void OnModelCreating(Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            modelBuilder.UseSerialColumns();
        }
    }
}

/*
 * Defines the IdentityServer operational-store contexts that migrations run against. The base
 * derives from PersistedGrantDbContext and builds its options from the operational connection
 * rather than the IdentityServer configuration connection, with default OperationalStoreOptions.
 * The provider subclasses only forward the options factory, and the PostgreSQL one also switches
 * key generation to serial columns.
 */
namespace GalviZa.Manager.Hosting
{
    using IdentityServer4.EntityFramework.DbContexts;
    using IdentityServer4.EntityFramework.Options;
    using Microsoft.EntityFrameworkCore;
    using UI.Extensions;

    public class MigrateIdentityServerOperationalDbContext : PersistedGrantDbContext
    {
        /// <summary>
        /// The connection comes from CreateOperationalConnection(true). That is where these
        /// contexts differ from the two configuration context families, which call
        /// CreateIdentityServerConnection(true).
        /// </summary>
        public MigrateIdentityServerOperationalDbContext(IMigrationDbContextOptionsFactory<PersistedGrantDbContext> migrationDbContextOptionsFactory) 
            : base(
                migrationDbContextOptionsFactory.Create(factory => factory.CreateOperationalConnection(true)),
                new OperationalStoreOptions())
        {
        }
    }

    /// <summary>
    /// Each provider has its own type so EF Core can keep a separate migration set for each
    /// provider.
    /// </summary>
    public class IdentityServerSqlServerOperationalDbContext : MigrateIdentityServerOperationalDbContext
    {
        public IdentityServerSqlServerOperationalDbContext(IMigrationDbContextOptionsFactory<PersistedGrantDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }
    }

    public class IdentityServerSqliteOperationalDbContext : MigrateIdentityServerOperationalDbContext
    {
        public IdentityServerSqliteOperationalDbContext(IMigrationDbContextOptionsFactory<PersistedGrantDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }
    }

    public class IdentityServerMySqlOperationalDbContext : MigrateIdentityServerOperationalDbContext
    {
        public IdentityServerMySqlOperationalDbContext(IMigrationDbContextOptionsFactory<PersistedGrantDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }
    }

    public class IdentityServerPostgreSqlOperationalDbContext : MigrateIdentityServerOperationalDbContext
    {
        public IdentityServerPostgreSqlOperationalDbContext(IMigrationDbContextOptionsFactory<PersistedGrantDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
        {
        }

        /// <summary>
        /// The base model is built first, then Npgsql serial columns are applied to generated keys.
        /// </summary>
        protected override void OnModelCreating(Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            modelBuilder.UseSerialColumns();
        }
    }
}

/*
 * Defines identity DbContext types for migrations, one subclass for each database provider, all
 * built on the same options. MigrateIdentityDbContext asks the migration options factory for
 * options on the identity connection. The provider subclasses only pass that factory through,
 * which gives each provider's migrations a distinct context type. Only the PostgreSQL variant
 * changes the model.
 */
using GalviZa.Identity;
using GalviZa.Manager.UI.Extensions;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.Hosting
{
    public class MigrateIdentityDbContext : GalviZaDbContext
    {
        /// <summary>
        /// The options are built while the base constructor runs, so the options factory must be
        /// usable whenever this context is resolved.
        /// </summary>
        public MigrateIdentityDbContext(IMigrationDbContextOptionsFactory<GalviZaDbContext> migrationDbContextOptionsFactory)
            : base(migrationDbContextOptionsFactory.Create(f => f.CreateIdentityConnection(true)))
        {
        }
    }

    public class SqlServerIdentityDbContext : MigrateIdentityDbContext
    {
        public SqlServerIdentityDbContext(IMigrationDbContextOptionsFactory<GalviZaDbContext> migrationDbContextOptionsFactory)
            : base(migrationDbContextOptionsFactory)
        {

        }
    }

    public class SqliteIdentityDbContext : MigrateIdentityDbContext
    {
        public SqliteIdentityDbContext(IMigrationDbContextOptionsFactory<GalviZaDbContext> migrationDbContextOptionsFactory)
            : base(migrationDbContextOptionsFactory)
        {

        }
    }

    public class MySqlIdentityDbContext : MigrateIdentityDbContext
    {
        public MySqlIdentityDbContext(IMigrationDbContextOptionsFactory<GalviZaDbContext> migrationDbContextOptionsFactory)
            : base(migrationDbContextOptionsFactory)
        {

        }
    }

    public class PostgreSqlIdentityDbContext : MigrateIdentityDbContext
    {
        public PostgreSqlIdentityDbContext(IMigrationDbContextOptionsFactory<GalviZaDbContext> migrationDbContextOptionsFactory)
            : base(migrationDbContextOptionsFactory)
        {

        }
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The base model is built first so that the identity mappings exist before the
            // PostgreSQL column convention is applied to them.
            base.OnModelCreating(modelBuilder);

            // UseSerialColumns is the Npgsql extension that makes generated key columns use
            // PostgreSQL serial types instead of identity columns.
            modelBuilder.UseSerialColumns();
        }
    }
}

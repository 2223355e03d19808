/*
 * Provides identity store contexts for migrations, one per database provider, each on the identity
 * connection. Options, including the pinned Identity schema version, come from the migration
 * options factory. The PostgreSQL variant alone sets serial columns.
 */
using System.Data.Common;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.UI.Configurations.Migrations;

public class MigrateIdentityDbContext : GalviZaDbContext
{
    /// <summary>
    /// The callback picks the identity database connection; there is no null guard on the factory.
    /// </summary>
    public MigrateIdentityDbContext(IMigrationDbContextOptionsFactory<GalviZaDbContext> migrationDbContextOptionsFactory) : base(
        migrationDbContextOptionsFactory.Create(factory => factory.CreateIdentityConnection(true)))
    {
    }
}

public class SqlServerIdentityDbContext : MigrateIdentityDbContext
{
    public SqlServerIdentityDbContext(IMigrationDbContextOptionsFactory<GalviZaDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }
}

public class SqliteIdentityDbContext : MigrateIdentityDbContext
{
    public SqliteIdentityDbContext(IMigrationDbContextOptionsFactory<GalviZaDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }
}

/// <summary>
/// An empty subclass that gives MySQL its own context type.
/// </summary>
public class MySqlIdentityDbContext : MigrateIdentityDbContext
{
    public MySqlIdentityDbContext(IMigrationDbContextOptionsFactory<GalviZaDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }
}

public class PostgreSqlIdentityDbContext : MigrateIdentityDbContext
{
    public PostgreSqlIdentityDbContext(IMigrationDbContextOptionsFactory<GalviZaDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }

    /// <summary>
    /// base.OnModelCreating must run first so that the identity model exists before the serial
    /// column default is applied.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        modelBuilder.UseSerialColumns();
    }
}

/*
 * Defines audit database contexts used for migrations. The base context gets its options from the
 * injected factory, built on the audit-records connection. Each database provider has its own
 * subclass. Only the PostgreSQL subclass changes the model.
 */
using GalviZa.Manager.UI.Extensions;
using Microsoft.EntityFrameworkCore;
using CYDETRA.Audit.EF;
using Npgsql;

namespace FenriFen.Manager.Hosting;

public class MigrateAuditDbContext : AuditDatabaseContext
{
    /// <summary>
    /// The options come from the factory's Create, whose callback opens the audit-records
    /// connection with the argument true.
    /// </summary>
    public MigrateAuditDbContext(IMigrationDbContextOptionsFactory<AuditDatabaseContext> migrationDbContextOptionsFactory)
        : base(migrationDbContextOptionsFactory.Create(factory =>
            factory.CreateAuditRecordsConnection(true)))
    {

    }
}

/// <summary>
/// This subclass, like the SQLite and MySQL ones, only forwards the factory and gives that provider
/// a separate context type.
/// </summary>
public class SqlServerAuditDbContext : MigrateAuditDbContext
{
    public SqlServerAuditDbContext(IMigrationDbContextOptionsFactory<AuditDatabaseContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }
}

public class SqliteAuditDbContext : MigrateAuditDbContext
{
    public SqliteAuditDbContext(IMigrationDbContextOptionsFactory<AuditDatabaseContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }
}

public class MySqlAuditDbContext : MigrateAuditDbContext
{
    public MySqlAuditDbContext(IMigrationDbContextOptionsFactory<AuditDatabaseContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }
}

public class PostgreSqlAuditDbContext : MigrateAuditDbContext
{
    public PostgreSqlAuditDbContext(IMigrationDbContextOptionsFactory<AuditDatabaseContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The base audit model is built first, so the serial-column convention applies to its key
        // columns.
        base.OnModelCreating(modelBuilder);

        // In the Npgsql provider, this makes generated integer keys use serial columns instead of
        // identity columns.
        modelBuilder.UseSerialColumns();
    }
}

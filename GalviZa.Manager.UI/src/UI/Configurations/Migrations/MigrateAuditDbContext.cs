/*
 * Provides audit database contexts for migrations, with one subclass per database provider. Each
 * gets its options from the migration options factory, using the audit records connection. Only
 * the PostgreSQL variant changes the model, switching key generation to serial columns.
 */
using System.Data.Common;
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using Microsoft.EntityFrameworkCore;
using CYDETRA.Audit.EF;

namespace GalviZa.Manager.UI.Configurations.Migrations;

public class MigrateAuditDbContext : AuditDatabaseContext
{
    public MigrateAuditDbContext(IMigrationDbContextOptionsFactory<AuditDatabaseContext> migrationDbContextOptionsFactory) : base(
        migrationDbContextOptionsFactory.Create(factory =>
        {
            // A null factory yields no connection instead of throwing inside the callback.
            if (factory == null)
            {
                return null;
            }
            return factory.CreateAuditRecordsConnection(true);
        }))
    {
    }
}

/// <summary>
/// Adds nothing beyond the base constructor; the separate type gives each provider its own context
/// type.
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

    protected override void OnModelCreating(Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        // Runs after the base model is built and sets the model's default value generation to
        // PostgreSQL serial columns instead of identity columns.
        modelBuilder.UseSerialColumns();
    }
}

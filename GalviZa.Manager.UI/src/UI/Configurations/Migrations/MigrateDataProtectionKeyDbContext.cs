/*
 * Provides data protection key contexts for migrations, one subclass per provider, each using the
 * data protection connection from the connection factory. The options factory chooses the EF
 * provider from configuration. Only the PostgreSQL subclass alters the model, using serial columns
 * for generated values.
 */
using System.Data.Common;
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Shared.DbContexts;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.UI.Configurations.Migrations;

public class MigrateDataProtectionKeyDbContext : DataProtectionKeyDbContext
{
    /// <summary>
    /// Calls the connection factory directly with no null check, unlike the audit context's
    /// callback.
    /// </summary>
    public MigrateDataProtectionKeyDbContext(IMigrationDbContextOptionsFactory<DataProtectionKeyDbContext> migrationDbContextOptionsFactory) : base(
        migrationDbContextOptionsFactory.Create(factory => factory.CreateDataProtectionConnection(true)))
    {
    }
}

public class SqlServerDataProtectionKeyDbContext : MigrateDataProtectionKeyDbContext
{
    public SqlServerDataProtectionKeyDbContext(IMigrationDbContextOptionsFactory<DataProtectionKeyDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }
}

/// <summary>
/// A distinct type for SQLite with no extra behaviour.
/// </summary>
public class SqliteDataProtectionKeyDbContext : MigrateDataProtectionKeyDbContext
{
    public SqliteDataProtectionKeyDbContext(IMigrationDbContextOptionsFactory<DataProtectionKeyDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }
}

public class MySqlDataProtectionKeyDbContext : MigrateDataProtectionKeyDbContext
{
    public MySqlDataProtectionKeyDbContext(IMigrationDbContextOptionsFactory<DataProtectionKeyDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }
}

public class PostgreSqlDataProtectionKeyDbContext : MigrateDataProtectionKeyDbContext
{
    public PostgreSqlDataProtectionKeyDbContext(IMigrationDbContextOptionsFactory<DataProtectionKeyDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }

    /// <summary>
    /// The override keeps the base model and then sets serial columns as the default key
    /// generation.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        modelBuilder.UseSerialColumns();
    }
}

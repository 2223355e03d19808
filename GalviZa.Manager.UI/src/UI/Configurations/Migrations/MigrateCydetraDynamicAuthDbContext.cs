/*
 * Provides dynamic authentication contexts for migrations, one per provider, each built on the
 * configuration connection. Unlike the audit and SAML contexts, the callback has no null guard on
 * the factory. The PostgreSQL variant alone switches generated keys to serial columns.
 */
using System.Data.Common;
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.UI.Configurations.Migrations;

public class MigrateCydetraDynamicAuthDbContext : CydetraDynamicAuthDbContext
{
    /// <summary>
    /// Options come from the shared migration factory; the callback chooses the configuration
    /// database connection.
    /// </summary>
    public MigrateCydetraDynamicAuthDbContext(IMigrationDbContextOptionsFactory<CydetraDynamicAuthDbContext> migrationDbContextOptionsFactory) : base(
        migrationDbContextOptionsFactory.Create(factory => factory.CreateConfigurationConnection(true)))
    {
    }
}

/// <summary>
/// An empty subclass whose only role is to be a distinct context type for SQL Server.
/// </summary>
public class SqlServerCydetraDynamicAuthDbContext : MigrateCydetraDynamicAuthDbContext
{
    public SqlServerCydetraDynamicAuthDbContext(IMigrationDbContextOptionsFactory<CydetraDynamicAuthDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }
}

public class SqliteCydetraDynamicAuthDbContext : MigrateCydetraDynamicAuthDbContext
{
    public SqliteCydetraDynamicAuthDbContext(IMigrationDbContextOptionsFactory<CydetraDynamicAuthDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }
}

public class MySqlCydetraDynamicAuthDbContext : MigrateCydetraDynamicAuthDbContext
{
    public MySqlCydetraDynamicAuthDbContext(IMigrationDbContextOptionsFactory<CydetraDynamicAuthDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }
}

public class PostgreSqlCydetraDynamicAuthDbContext : MigrateCydetraDynamicAuthDbContext
{
    public PostgreSqlCydetraDynamicAuthDbContext(IMigrationDbContextOptionsFactory<CydetraDynamicAuthDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }

    /// <summary>
    /// The base model is built first, then the PostgreSQL default value generation becomes serial
    /// columns.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        modelBuilder.UseSerialColumns();
    }
}

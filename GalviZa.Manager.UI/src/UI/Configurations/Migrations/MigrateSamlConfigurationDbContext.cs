/*
 * Provides SAML configuration contexts for migrations, with one subclass per database provider.
 * All of them use the configuration connection from the connection factory. The base constructor's
 * options come from the migration options factory. The constructor then replaces StoreOptions with
 * a new default SamlConfigurationStoreOptions. Only the PostgreSQL subclass changes the model,
 * making serial columns the default for generated values.
 */
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.DbContexts;
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Options;

namespace GalviZa.Manager.UI.Configurations.Migrations;

public class MigrateSamlConfigurationDbContext : SamlConfigurationDbContext
{
    public MigrateSamlConfigurationDbContext(IMigrationDbContextOptionsFactory<SamlConfigurationDbContext> migrationDbContextOptionsFactory) : base(
        migrationDbContextOptionsFactory.Create(factory =>
        {
            // Guards against a null factory by returning no connection instead of dereferencing
            // it.
            if (factory == null)
            {
                return null;
            }
            return factory.CreateConfigurationConnection(true);
        }))
    {
        // Set after base construction; every provider subclass inherits these default
        // configuration store options.
        this.StoreOptions = new SamlConfigurationStoreOptions();
    }
}

public class SqlServerSamlConfigurationDbContext : MigrateSamlConfigurationDbContext
{
    public SqlServerSamlConfigurationDbContext(IMigrationDbContextOptionsFactory<SamlConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }
}

/// <summary>
/// An empty SQLite subclass that exists as its own context type.
/// </summary>
public class SqliteSamlConfigurationDbContext : MigrateSamlConfigurationDbContext
{
    public SqliteSamlConfigurationDbContext(IMigrationDbContextOptionsFactory<SamlConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }
}

public class MySqlSamlConfigurationDbContext : MigrateSamlConfigurationDbContext
{
    public MySqlSamlConfigurationDbContext(IMigrationDbContextOptionsFactory<SamlConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }
}

public class PostgreSqlSamlConfigurationDbContext : MigrateSamlConfigurationDbContext
{
    public PostgreSqlSamlConfigurationDbContext(IMigrationDbContextOptionsFactory<SamlConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }
    /// <summary>
    /// The base configuration model is built before serial columns are set as the PostgreSQL
    /// default.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        modelBuilder.UseSerialColumns();
    }
}

/*
 * Provides SAML artifact contexts for migrations, one per database provider, each on the
 * configuration connection. After base construction, the constructor gives the context a fresh
 * default SamlArtifactStoreOptions. The PostgreSQL variant sets serial columns for generated keys.
 */
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Cydetra.Saml.EntityFramework.DbContexts;
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using Cydetra.Saml.EntityFramework.Options;

namespace GalviZa.Manager.UI.Configurations.Migrations;

public class MigrateSamlArtifactDbContext : SamlArtifactDbContext
{
    public MigrateSamlArtifactDbContext(IMigrationDbContextOptionsFactory<SamlArtifactDbContext> migrationDbContextOptionsFactory) : base(
        migrationDbContextOptionsFactory.Create(factory =>
        {
            // A null factory returns no connection, so the options factory receives null rather
            // than an exception from this callback.
            if (factory == null)
            {
                return null;
            }
            // Artifacts share the configuration connection with the SAML configuration and dynamic
            // auth contexts.
            return factory.CreateConfigurationConnection(true);
        }))
    {
        // Store options are assigned after the base constructor, so every subclass gets default
        // artifact store settings.
        this.StoreOptions = new SamlArtifactStoreOptions();
    }
}

public class SqlServerSamlArtifactDbContext : MigrateSamlArtifactDbContext
{
    public SqlServerSamlArtifactDbContext(IMigrationDbContextOptionsFactory<SamlArtifactDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }
}

public class SqliteSamlArtifactDbContext : MigrateSamlArtifactDbContext
{
    public SqliteSamlArtifactDbContext(IMigrationDbContextOptionsFactory<SamlArtifactDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }
}

public class MySqlSamlArtifactDbContext : MigrateSamlArtifactDbContext
{
    public MySqlSamlArtifactDbContext(IMigrationDbContextOptionsFactory<SamlArtifactDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }
}

public class PostgreSqlSamlArtifactDbContext : MigrateSamlArtifactDbContext
{
    public PostgreSqlSamlArtifactDbContext(IMigrationDbContextOptionsFactory<SamlArtifactDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory)
    {
    }
    /// <summary>
    /// Builds the base artifact model, then applies the serial column default for PostgreSQL.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        modelBuilder.UseSerialColumns();
    }
}

/*
 * Builds DbContextOptions for a migration context. The EF provider is chosen from the configured
 * provider name, the connection comes from a caller callback, and the migrations assembly comes
 * from the assembly name provider. Every Create call also attaches a small private service
 * provider that fixes the ASP.NET Identity store schema version at 3. The migration contexts in
 * this namespace call Create from their constructors.
 */
using System.Data.Common;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.UI.Extensions.DependencyInjection;
using IdentityModel;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure.Internal;

namespace GalviZa.Manager.UI.Configurations.Migrations;

public class MigrationDbContextOptionsFactory<TContext> : IMigrationDbContextOptionsFactory<TContext>
    where TContext : DbContext
{
    /// <summary>
    /// Worked out once per factory from TContext; it becomes an empty string when the provider
    /// returns null.
    /// </summary>
    private string MigrationAssembly;
    private readonly IAdminUIConfiguration adminUIConfiguration;
    private readonly IBaseDatabaseConnectionFactory databaseConnectionFactory;

    public MigrationDbContextOptionsFactory(IAdminUIConfiguration adminUIConfiguration,
        IBaseDatabaseConnectionFactory databaseConnectionFactory,
        IAssemblyNameProvider assemblyNameProvider)
    {
        MigrationAssembly = assemblyNameProvider.GetAssemblyNameByContext<TContext>() ?? string.Empty;
        this.adminUIConfiguration = adminUIConfiguration ?? throw new ArgumentNullException(nameof(adminUIConfiguration));
        this.databaseConnectionFactory = databaseConnectionFactory ?? throw new ArgumentNullException(nameof(databaseConnectionFactory));
    }

    /// <summary>
    /// The callback is invoked with the injected connection factory only after a supported provider
    /// name has matched.
    /// </summary>
    public DbContextOptions<TContext> Create(Func<IBaseDatabaseConnectionFactory, DbConnection> getConnection)
    {
        var optionsBuilder = new DbContextOptionsBuilder<TContext>();
        // Attached before the provider is chosen, so every provider branch gets the same Identity
        // options.
        AddLatestIdentityOptions(optionsBuilder);

        // The switch compares exact strings, so letter case must match, such as "SqlServer" but
        // not "sqlserver".
        switch (adminUIConfiguration.TryGetDbProvider())
        {
            case "SqlServer":
                optionsBuilder.UseSqlServer(getConnection(databaseConnectionFactory), options =>
                {
                    options.MigrationsAssembly(MigrationAssembly);
                });
                break;

            case "Sqlite":
                optionsBuilder.UseSqlite(getConnection(databaseConnectionFactory), options =>
                {
                    options.MigrationsAssembly(MigrationAssembly);
                });
                break;
            case "MySql":
                // The MySQL server version is fixed at 5.6.49 rather than detected from the
                // connection.
                optionsBuilder.UseMySql(getConnection(databaseConnectionFactory), new MySqlServerVersion(new Version(5, 6, 49)), options =>
                {
                    options.MigrationsAssembly(MigrationAssembly);
                });
                break;
            // Both spellings lead to Npgsql, so either configured value works.
            case "PostreSql":
            case "PostgreSql":
                optionsBuilder.UseNpgsql(getConnection(databaseConnectionFactory), options =>
                {
                    options.MigrationsAssembly(MigrationAssembly);
                    // Npgsql generates SQL suited to PostgreSQL 9.5.
                    options.SetPostgresVersion(new Version(9, 5));
                });
                break;

            default:
                // Any other provider name fails here, before any connection is requested.
                throw new NotImplementedException($"Database Provider for {adminUIConfiguration.DbProvider} not supported.");
        }

        return optionsBuilder.Options;
    }

    /// <summary>
    /// A fresh container is built on each call, holding only IdentityOptions with schema version 3.
    /// Identity's context model reads these options from the application service provider, which
    /// fixes the schema shape used for migrations.
    /// </summary>
    private void AddLatestIdentityOptions(DbContextOptionsBuilder builder)
    {
        var serviceCollection = new ServiceCollection();
        serviceCollection.Configure<IdentityOptions>(opt => opt.Stores.SchemaVersion = IdentitySchemaVersions.Version3);
        var serviceProvider = serviceCollection.BuildServiceProvider();

        builder.UseApplicationServiceProvider(serviceProvider);
    }
}

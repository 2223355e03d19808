/*
 * Turns a database provider name into a delegate that configures an Entity Framework Core options
 * builder. Each returned delegate looks up the assembly name provider and the connection factory
 * in the service provider it receives, builds the connection through the caller's getConnection
 * callback, and sets the migrations assembly to the startup assembly. Unknown names throw.
 */
using System;
using System.Data.Common;
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.BusinessLogic.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Npgsql.EntityFrameworkCore.PostgreSQL;

namespace GalviZa.Manager.UI.Builder;

public static class ConfigureDbContext
{
    internal static Action<IServiceProvider, DbContextOptionsBuilder>
        ConfigureDbContextConnection(string dbProvider,
            Func<IBaseDatabaseConnectionFactory, DbConnection> getConnection)
    {
        // The match is on exact, case-sensitive strings, so a value such as "sqlserver" falls to
        // the default branch.
        switch (dbProvider)
        {
            case nameof(DatabaseType.SqlServer):
                // Nothing is resolved at this point; the lambda does its lookups each time EF Core
                // calls it with a service provider.
                return (sp, builder) =>
                {
                    var assemblyProvider = sp.GetService<IAssemblyNameProvider>();
                    var c = sp.GetService<IBaseDatabaseConnectionFactory>();
                    builder.UseSqlServer(
                        getConnection(c),
                        options => { options.MigrationsAssembly(assemblyProvider.GetStartupAssemblyName()); });
                };
            case nameof(DatabaseType.Sqlite):
                return (sp, builder) =>
                {
                    var assemblyProvider = sp.GetService<IAssemblyNameProvider>();
                    var c = sp.GetService<IBaseDatabaseConnectionFactory>();
                    builder.UseSqlite(
                        getConnection(c),
                        options => { options.MigrationsAssembly(assemblyProvider.GetStartupAssemblyName()); });
                };
            case nameof(DatabaseType.MySql):
                return (sp, builder) =>
                {
                    var assemblyProvider = sp.GetService<IAssemblyNameProvider>();
                    var c = sp.GetService<IBaseDatabaseConnectionFactory>();
                    // The MySQL server version is passed as a fixed value rather than detected, so
                    // SQL is generated for that version whatever server is connected.
                    builder.UseMySql(
                        getConnection(c),
                        new MySqlServerVersion(new Version(5, 6, 49)),
                        options => { options.MigrationsAssembly(assemblyProvider.GetStartupAssemblyName()); });
                };
            // Both this literal and the enum name select the Npgsql configuration.
            case "PostreSql":
            case nameof(DatabaseType.PostgreSql):
                return (sp, builder) =>
                {
                    var assemblyProvider = sp.GetService<IAssemblyNameProvider>();
                    var c = sp.GetService<IBaseDatabaseConnectionFactory>();
                    
                    builder.UseNpgsql(
                        getConnection(c),
                        options =>
                        {
                            options.MigrationsAssembly(assemblyProvider.GetStartupAssemblyName());
                            // Sets the PostgreSQL version the provider targets when it generates
                            // SQL.
                            options.SetPostgresVersion(new Version(9, 5));
                        });
                };
            // Any other name fails as soon as the delegate is requested, before any options are
            // built.
            default:
                throw new NotImplementedException($"Database Provider for {dbProvider} not supported.");
        }
    }
}

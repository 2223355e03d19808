/*
 * Writes rows into the __EFMigrationsHistory table of a database without running the migrations,
 * so Entity Framework treats them as applied. InsertHistory lists the migration ids defined for
 * the given context and asks the schema service for the current tables. It then either creates the
 * history table or skips ids already recorded. The remaining ids go in with the Entity Framework
 * assembly version in one INSERT statement. Connections come from the schema service for the
 * provider mapped from the provider string.
 */
using System.Data.Common;
using System.Reflection;
using System.Text;
using Duende.IdentityServer.EntityFramework.DbContexts;
using GalviZa.Manager.Api.MigrationRunner.SchemaCheck;
using GalviZa.Manager.Api.Mappers;
using GalviZa.Manager.DbContexts;
using GalviZa.Shared;
using Microsoft.EntityFrameworkCore;
using CYDETRA.Audit.EF;
using Cydetra.Saml.EntityFramework;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework;
using Cydetra.WsFederation.EntityFramework;

namespace GalviZa.Manager.Api.MigrationRunner;

public class MigrationHistoryInserter : IMigrationHistoryInserter
{
    private readonly IDbSchemaService schemaService;

    public MigrationHistoryInserter(IDbSchemaService schemaService)
    {
        this.schemaService = schemaService ?? throw new ArgumentNullException(nameof(schemaService));
    }

    public async Task InsertHistory(DbContext dbContext, string provider, MigrationType schemaType,
        string connectionString)
    {
        // GetMigrations lists every migration defined in the context's assembly, not only the ones
        // already applied to the database.
        var appliedMigrations = dbContext.Database.GetMigrations().ToList();

        var dbDetails = new DatabaseConnectionDetails(DbProviderMapper.MapProviderStringToType(provider), schemaType,
            connectionString);
        var tableSchemaList = schemaService.GenerateCurrentSchema(dbDetails);

        // A null table list, or one with no table named __efmigrationshistory in any casing, means
        // the table must be created first. In that case no existing keys are read.
        var createMigrationsTableBeforeInsertion = tableSchemaList == null || tableSchemaList.All(x =>
            x.Name.ToLower() != "__efmigrationshistory");

        if (!createMigrationsTableBeforeInsertion)
        {
            var existingMigrationKeys =
                await GetExistingMigrationHistoryKeys(dbDetails.Provider, connectionString);
            // An id is dropped when it contains any recorded id as a substring. For example, with
            // ids A and B where A is already recorded, only B remains.
            appliedMigrations = appliedMigrations
                .Where(x => !existingMigrationKeys.Any(x.Contains)).ToList();
        }

        var efVersion = GetEntityFrameworkVersion();
        var sb = new StringBuilder();
        sb.Append(
            "INSERT INTO __EFMigrationsHistory (MigrationId, ProductVersion) VALUES ");
        // Puts a comma after every tuple except the last. For ids A and B the statement ends ('A',
        // 'ver') ,('B', 'ver') with a trailing space.
        for (var i = 0; i < appliedMigrations.Count(); i++)
        {
            var migration = appliedMigrations.ElementAt(i);
            sb.Append($"('{migration}', '{efVersion}') {(i == appliedMigrations.Count() - 1 ? "" : ",")}");
        }

        var insertionScript = sb.ToString();

        using var conn = schemaService.CreateDbConnectionForProvider(dbDetails.Provider, connectionString);

        await conn.OpenAsync();
        // Creates the table on the same open connection before the insert, because the insert
        // targets this table.
        if (createMigrationsTableBeforeInsertion)
        {
            var migrationsHistoryTableBuilderCommand = conn.CreateCommand();
            migrationsHistoryTableBuilderCommand.CommandText = CreateMigrationsHistoryTable(dbDetails.Provider);
            await migrationsHistoryTableBuilderCommand.ExecuteNonQueryAsync();
        }

        // Skipped when no ids remain, because the statement would otherwise end after VALUES with
        // no tuples.
        if (appliedMigrations.Count > 0)
        {
            var insertMigrationsCommand = conn.CreateCommand();
            insertMigrationsCommand.CommandText = insertionScript;
            await insertMigrationsCommand.ExecuteNonQueryAsync();
        }
        await conn.CloseAsync();
    }

    /// <summary>
    /// Opens its own connection, separate from the one in InsertHistory, and returns the
    /// MigrationId value of every row in table order.
    /// </summary>
    public async Task<List<string>> GetExistingMigrationHistoryKeys(DatabaseType dbType, string connectionString)
    {
        var migrations = new List<string>();

        const string queryString = "SELECT * FROM __EFMigrationsHistory;";

        await using var conn = schemaService.CreateDbConnectionForProvider(dbType, connectionString);

        await conn.OpenAsync();
        var command = conn.CreateCommand();
        command.CommandText = queryString;

        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync()) migrations.Add(reader["MigrationId"].ToString()!);

        await conn.CloseAsync();
        return migrations;
    }

    /// <summary>
    /// SQL Server and MySQL share one statement. Any other DatabaseType value throws an
    /// ArgumentException whose message is the text "databaseType".
    /// </summary>
    internal string CreateMigrationsHistoryTable(DatabaseType databaseType)
    {
        switch (databaseType)
        {
            case DatabaseType.SqlServer:
            case DatabaseType.MySql:
                return "CREATE TABLE __EFMigrationsHistory (MigrationId NVARCHAR(150) PRIMARY KEY NOT NULL, ProductVersion NVARCHAR(32) NOT NULL)";
            case DatabaseType.Sqlite:
                return "CREATE TABLE __EFMigrationsHistory (MigrationId TEXT PRIMARY KEY NOT NULL, ProductVersion TEXT NOT NULL)";
            case DatabaseType.PostgreSql:
                return "CREATE TABLE __EFMigrationsHistory (MigrationId VARCHAR(150) PRIMARY KEY NOT NULL, ProductVersion VARCHAR(32) NOT NULL)";
            default:
                throw new ArgumentException(nameof(databaseType));
        }
    }

    /// <summary>
    /// Uses the version of the assembly that defines DbContext, as its four-part string, for every
    /// ProductVersion value.
    /// </summary>
    private string GetEntityFrameworkVersion()
    {
        var assemblyVersion = typeof(DbContext).GetTypeInfo().Assembly.GetName().Version;
        if (assemblyVersion == null) throw new NullReferenceException(nameof(assemblyVersion));
        var efVersion = assemblyVersion.ToString();
        return efVersion;
    }
}

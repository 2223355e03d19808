/*
 * Turns the console configuration into a migration plan. Run reads the migration type and provider
 * strings and stores the history flag in a field that the helper methods read. It then either
 * prints help, or queues migrations on the builder and calls RunMigrations once. Composite types
 * expand into fixed, ordered lists of single migrations, each paired with a deferred connection
 * creator chosen per type.
 */
using System.Data.Common;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.Hosting;
using GalviZa.Manager.Mappers;
using GalviZa.Manager.UI.Extensions;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.MigrationRunner;

public class ConsoleMigrationRunner : ConsoleRunner, IMigrationConsoleRunner
{
    private readonly IAdminUIMigrationBuilder builder;
    private readonly ILogger<ConsoleMigrationRunner> logger;
    /// <summary>
    /// Set at the start of Run, before any AddMigration call, and passed unchanged to every
    /// migration queued in that run.
    /// </summary>
    private bool insertMigrationHistory;

    public ConsoleMigrationRunner(IAdminUIMigrationBuilder builder, ILogger<ConsoleMigrationRunner> logger)
    {
        this.builder = builder ?? throw new ArgumentNullException(nameof(builder));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public override void Run(IAdminUIConfiguration configuration)
    {
        var migrationType = configuration.MigrationToRun;
        insertMigrationHistory = configuration.TakeControlOfMigrations;

        // A null or empty type prints the embedded migrate help and returns without queuing or
        // running anything.
        if (string.IsNullOrEmpty(migrationType))
        {
            Help("GalviZa.Manager.UI.Resources.migrateHelp.txt");
            return;
        }

        // Parsing ignores case, so "duende" gives MigrationType.Duende. A numeric string also
        // parses, and an undefined number falls to the default branch and throws in
        // GetConnectionCreator.
        if (!Enum.TryParse<MigrationType>(migrationType, true, out var migrationTypeValue))
        {
            throw new InvalidMigrationException($"Invalid migration type: {migrationType}");
        }

        var dbProvider = configuration.TryGetDbProvider();
        // A null or unknown provider string fails this check and throws, which is why dbProvider
        // is treated as non-null below. The builder receives the string itself, not the parsed
        // value.
        if (!Enum.TryParse<DatabaseType>(dbProvider, true, out var dbProviderType))
        {
            throw new Exception($"Unsupported DbProvider: {dbProvider}");
        }

        switch (migrationTypeValue)
        {
            case MigrationType.AllSchema:
                ConfigureAllMigrations(dbProvider!);
                break;
            case MigrationType.IdentityOnly:
                ConfigureIdentityOnlyMigrations(dbProvider!);
                break;
            case MigrationType.IdentityServerOnly:
                ConfigureIdentityServerOnlyMigrations(dbProvider!);
                break;
            case MigrationType.AdminUISchema:
                AddAdminUIMigrationsToBuilder(dbProvider!);
                break;
            default:
                // GetConnectionCreator is evaluated before AddMigration, so a type without a
                // connection mapping throws before anything is queued for it.
                builder.AddMigration(migrationTypeValue, dbProvider!, GetConnectionCreator(migrationTypeValue), insertMigrationHistory);
                break;
        }

        builder.RunMigrations();
    }

    /// <summary>
    /// Queues IdentityServer9, Duende and IdentityServer11, then the five admin UI migrations, in
    /// that order.
    /// </summary>
    private void ConfigureAllMigrations(string dbProvider)
    {
        builder
            .AddMigration(MigrationType.IdentityServer9, dbProvider, GetConnectionCreator(MigrationType.IdentityServer9), insertMigrationHistory)
            .AddMigration(MigrationType.Duende, dbProvider, GetConnectionCreator(MigrationType.Duende), insertMigrationHistory)
            .AddMigration(MigrationType.IdentityServer11, dbProvider, GetConnectionCreator(MigrationType.IdentityServer11), insertMigrationHistory);

        AddAdminUIMigrationsToBuilder(dbProvider);
    }

    /// <summary>
    /// This is the all-schema plan without Duende and IdentityServer11: only IdentityServer9 plus
    /// the admin UI migrations.
    /// </summary>
    private void ConfigureIdentityOnlyMigrations(string dbProvider)
    {
        logger.LogWarning("This migration will fail if your database does not contain Identity Server schema");

        builder.AddMigration(MigrationType.IdentityServer9, dbProvider, GetConnectionCreator(MigrationType.IdentityServer9), insertMigrationHistory);

        AddAdminUIMigrationsToBuilder(dbProvider);
    }

    /// <summary>
    /// Queues Duende and IdentityServer11 ahead of the admin UI migrations, leaving out
    /// IdentityServer9.
    /// </summary>
    private void ConfigureIdentityServerOnlyMigrations(string dbProvider)
    {
        builder
            .AddMigration(MigrationType.Duende, dbProvider, GetConnectionCreator(MigrationType.Duende), insertMigrationHistory)
            .AddMigration(MigrationType.IdentityServer11, dbProvider, GetConnectionCreator(MigrationType.IdentityServer11), insertMigrationHistory);

        AddAdminUIMigrationsToBuilder(dbProvider);
    }

    /// <summary>
    /// Shared tail of every composite plan and the whole of AdminUISchema: DuendeExtended,
    /// AuditModule, SamlIdP, WsFederation and DataProtectionKey, in that order.
    /// </summary>
    private void AddAdminUIMigrationsToBuilder(string dbProvider)
    {
        builder
            .AddMigration(MigrationType.DuendeExtended, dbProvider, GetConnectionCreator(MigrationType.DuendeExtended), insertMigrationHistory)
            .AddMigration(MigrationType.AuditModule, dbProvider, GetConnectionCreator(MigrationType.AuditModule), insertMigrationHistory)
            .AddMigration(MigrationType.SamlIdP, dbProvider, GetConnectionCreator(MigrationType.SamlIdP), insertMigrationHistory)
            .AddMigration(MigrationType.WsFederation, dbProvider, GetConnectionCreator(MigrationType.WsFederation), insertMigrationHistory)
            .AddMigration(MigrationType.DataProtectionKey, dbProvider, GetConnectionCreator(MigrationType.DataProtectionKey), insertMigrationHistory);
    }

    /// <summary>
    /// Returns a delegate, so no connection is created here; the builder supplies the factory
    /// later. Duende, DuendeExtended, SamlIdP and WsFederation share the identity server
    /// connection. Any other type, composites included, throws when the creator is selected.
    /// </summary>
    private Func<IDatabaseConnectionFactory, DbConnection> GetConnectionCreator(MigrationType migrationType)
    {
        return migrationType switch
        {
            MigrationType.Duende => factory => factory.CreateIdentityServerConnection(true),
            MigrationType.DuendeExtended => factory => factory.CreateIdentityServerConnection(true),
            MigrationType.SamlIdP => factory => factory.CreateIdentityServerConnection(true),
            MigrationType.WsFederation => factory => factory.CreateIdentityServerConnection(true),
            MigrationType.IdentityServer11 => factory => factory.CreateOperationalConnection(true),
            MigrationType.IdentityServer9 => factory => factory.CreateIdentityConnection(true),
            MigrationType.AuditModule => factory => factory.CreateAuditRecordsConnection(true),
            MigrationType.DataProtectionKey => factory => factory.CreateDataProtectionConnection(true),
            _ => throw new InvalidMigrationException($"Invalid migration type: {migrationType}")
        };
    }
}

/*
 * Builds an audit database context whose options come from the migration options factory, with
 * migrations enabled.
 */
using System.Data.Common;
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.BusinessLogic.Duende.Configuration.Database;
using CYDETRA.Audit.EF;

namespace GalviZa.Manager.UI.Configurations.Migrations;

/// <summary>
/// If the factory isn't an IDuendeDbConnectionFactory, the lambda returns null instead of a
/// connection.
/// </summary>
public class MigrateAuditDbContext(IMigrationDbContextOptionsFactory<AuditDatabaseContext> migrationDbContextOptionsFactory) :
    AuditDatabaseContext(migrationDbContextOptionsFactory
        .Create(factory => (factory as IDuendeDbConnectionFactory)?.CreateAuditRecordsConnection(runMigrations: true)));

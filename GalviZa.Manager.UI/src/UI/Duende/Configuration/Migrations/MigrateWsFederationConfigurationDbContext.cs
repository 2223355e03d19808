/*
 * Builds a WS-Federation configuration context for migrations, taking its options from an injected
 * factory.
 */
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.UI.Configurations.Migrations;
using Cydetra.WsFederation.EntityFramework.DbContexts;

namespace GalviZa.Manager.UI.Duende.Configuration.Migrations;

public class MigrateWsFederationConfigurationDbContext : WsFederationConfigurationDbContext
{
    /// <summary>
    /// If the factory passed to the callback is not an IDuendeDbConnectionFactory, the lambda
    /// yields null instead of throwing.
    /// </summary>
    public MigrateWsFederationConfigurationDbContext(IMigrationDbContextOptionsFactory<WsFederationConfigurationDbContext> migrationDbContextOptionsFactory) : base(migrationDbContextOptionsFactory.Create(factory => (factory as IDuendeDbConnectionFactory)?.CreateIdentityServerConnection(true)))
    { }
}

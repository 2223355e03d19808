using System;
using System.Data.Common;
using GalviZa.Manager.Api.Mappers;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.MigrationRunner;
using GalviZa.Manager.UI.DatabaseTools.Exceptions;
using GalviZa.Manager.UI.DatabaseTools.SchemaCheck;
using GalviZa.Manager.UI.Extensions.DependencyInjection;
using MigrationType = GalviZa.Manager.BusinessLogic.Configuration.Migrations.MigrationType;

namespace GalviZa.Manager.UI.IdentityServer.DatabaseTools.SchemaCheck
{
    /// <summary>
    /// -schema TYPE: checks one store's tables and columns against its model, over the connection
    /// the migrations of that store use, and writes the result between SchemaCheckerResultStart
    /// and SchemaCheckerResultEnd for the installer.
    /// </summary>
    public class DuendeCheckSchemaRunner : ConsoleRunner, ICheckSchemaConsoleRunner
    {
        private readonly ISchemaChecker schemaChecker;
        private readonly ISchemaCheckConsoleRunnerLogger logger;

        public DuendeCheckSchemaRunner(ISchemaChecker schemaChecker, ISchemaCheckConsoleRunnerLogger logger)
        {
            this.schemaChecker = schemaChecker ?? throw new ArgumentNullException(nameof(schemaChecker));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// This follows the same first steps as the migration runner. It checks exactly one store
        /// and does not parse the provider against DatabaseType here.
        /// </summary>
        public override void Run(IAdminUIConfiguration configuration)
        {
            if (string.IsNullOrEmpty(configuration.MigrationToRun))
            {
                Help("GalviZa.Manager.UI.Resources.schemaCheckHelp.txt");
                return;
            }

            if (!Enum.TryParse<MigrationType>(configuration.MigrationToRun, true, out var schemaType))
            {
                throw new InvalidMigrationException($"Invalid schema type: {configuration.MigrationToRun}");
            }

            // Arguments are evaluated left to right, so the provider is mapped before the store is
            // looked up. All, IdentityOnly, IdentityServerOnly and AdminUI parse as valid names
            // but have no arm in GetConnectionCreator, so they throw InvalidMigrationException
            // here.
            var details = new DatabaseConnectionDetails(configuration.TryGetDbProvider().MapProviderStringToType(), schemaType, GetConnectionCreator(schemaType));
            logger.LogStart(schemaType.ToString(), 1, 1);
            var result = schemaChecker.ValidateSchema(details);
            // Messages are logged whatever the outcome, and a null list is treated as empty.
            foreach (var message in result.ErrorMessages ?? Array.Empty<string>())
            {
                logger.LogException(message);
            }

            if (result.IsValid)
            {
                logger.LogComplete(schemaType.ToString());
            }
            else
            {
                logger.LogHelp();
            }

            // This is written for both outcomes, after all log output. The JSON sits on one line
            // between the two fixed markers.
            Console.WriteLine("SchemaCheckerResultStart " + System.Text.Json.JsonSerializer.Serialize(result) + " SchemaCheckerResultEnd");
        }

        /// <summary>The same connection per store as the migrations (DuendeMigrationRunner).</summary>
        private static Func<IBaseDatabaseConnectionFactory, DbConnection> GetConnectionCreator(MigrationType schemaType)
        {
            // Here a factory that is not IDuendeDbConnectionFactory yields a null connection
            // instead of an exception. Audit is created on the base factory without a cast.
            return schemaType switch
            {
                MigrationType.Configuration or MigrationType.ExtendedConfiguration or MigrationType.Saml or MigrationType.WsFed or MigrationType.CydetraDynamicAuth
                    => factory => (factory as IDuendeDbConnectionFactory)?.CreateIdentityServerConnection(true),
                MigrationType.Operational => factory => (factory as IDuendeDbConnectionFactory)?.CreateOperationalConnection(true),
                MigrationType.Identity => factory => factory.CreateIdentityConnection(true),
                MigrationType.Audit => factory => factory.CreateAuditRecordsConnection(true),
                MigrationType.DataProtection => factory => factory.CreateDataProtectionConnection(true),
                _ => throw new InvalidMigrationException($"Invalid schema type: {schemaType}")
            };
        }
    }
}

/*
 * Reads the configured migration name and database provider, queues the matching schema migrations
 * on the injected builder, and then runs them all at once. Run validates both strings first.
 * Aggregate names such as All, IdentityOnly, IdentityServerOnly and AdminUI expand into fixed sets
 * of stores through the private helpers, while any other name queues one store directly. Every
 * queued store gets a connection-creator delegate from GetConnectionCreator and the
 * TakeControlOfMigrations flag, which Run copies into a field before any helper runs. An empty
 * migration name prints embedded help text instead and migrates nothing.
 */
using System;
using System.IO;
using System.Reflection;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;
using MigrationType = GalviZa.Manager.BusinessLogic.Configuration.Migrations.MigrationType;
using GalviZa.Manager.MigrationRunner;
using GalviZa.Manager.UI.DatabaseTools;
using GalviZa.Manager.UI.DatabaseTools.Exceptions;
using GalviZa.Manager.UI.DatabaseTools.MigrationRunner;
using GalviZa.Manager.UI.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.UI.IdentityServer.DatabaseTools.MigrationRunner
{
    public class DuendeMigrationRunner : ConsoleRunner, IMigrationConsoleRunner
    {
        private readonly IAdminUIMigrationBuilder builder;
        private readonly ILogger<DuendeMigrationRunner> logger;
        /// <summary>
        /// Assigned at the start of every Run and read by each AddMigration call in the helpers.
        /// The helpers therefore depend on Run having set it first; before the first Run it is
        /// false.
        /// </summary>
        private bool insertMigrationHistory;

        /// <summary>
        /// Creates an instance of <see cref="DuendeMigrationRunner"/>.
        /// </summary>
        /// <param name="builder">An instance of type <see cref="IAdminUIMigrationBuilder"/>.</param>
        /// <param name="logger">An instance of type <see cref="ILogger{TCategoryName}"/>>.</param>
        public DuendeMigrationRunner(IAdminUIMigrationBuilder builder, ILogger<DuendeMigrationRunner> logger)
        {
            // Null checks fail at construction, so the logger and builder can be used later
            // without checks.
            this.builder = builder ?? throw new ArgumentNullException(nameof(builder));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Looks the resource up by its full manifest name in the assembly that contains this
        /// class. An unknown name prints a message and returns without throwing. The using
        /// declarations dispose the reader and the stream when the method ends.
        /// </summary>
        public void Help(string resource)
        {
            var assembly = Assembly.GetAssembly(typeof(DuendeMigrationRunner));
            using var stream = assembly?.GetManifestResourceStream(resource);
            if (stream == null)
            {
                Console.WriteLine($"Could not find embedded resource: {resource}");
                return;
            }

            using var reader = new StreamReader(stream);
            var helpText = reader.ReadToEnd();
            Console.WriteLine($"{helpText}");
        }

        public override void Run(IAdminUIConfiguration configuration)
        {
            var migration = configuration.MigrationToRun;
            insertMigrationHistory = configuration.TakeControlOfMigrations;
            // A missing or empty name is not treated as an error: the help resource is shown and
            // the builder is never touched.
            if (string.IsNullOrEmpty(migration))
            {
                Help(@"GalviZa.Manager.UI.IdentityServer.Resources.migrateHelp.txt");
                return;
            }

            // Parsing ignores case, so "auditonly"-style casing differences still match.
            // Enum.TryParse also accepts numeric strings, so a number parses even if it names no
            // defined member.
            if (!Enum.TryParse<MigrationType>(migration, true, out var migrationType))
            {
                throw new InvalidMigrationException($"Invalid migration type: {migration}");
            }

            var dbProvider = configuration.TryGetDbProvider();
            // The provider string is only validated against DatabaseType. The parsed value is
            // discarded, and the original string is what gets passed to the builder. A failure
            // here throws a plain Exception rather than InvalidMigrationException.
            if (!Enum.TryParse<DatabaseType>(dbProvider, true, out _))
            {
                throw new Exception($"Unsupported DbProvider: {dbProvider}");
            }

            switch (migrationType)
            {
                case MigrationType.All:
                    ConfigureAllMigrations(dbProvider);
                    break;
                case MigrationType.IdentityOnly:
                    ConfigureIdentityOnlyMigrations(dbProvider);
                    break;
                case MigrationType.IdentityServerOnly:
                    ConfigureIdentityServerOnlyMigrations(dbProvider);
                    break;
                case MigrationType.AdminUI:
                    AddAdminUIMigrationsToBuilder(dbProvider);
                    break;
                default:
                    // A single store name, e.g. "Audit", queues just that schema. A name that
                    // parses but has no connection mapping makes GetConnectionCreator throw
                    // InvalidMigrationException before anything is run.
                    builder.AddMigration(migrationType, dbProvider, GetConnectionCreator(migrationType), insertMigrationHistory);
                    break;
            }

            // Called once, after every AddMigration, so all queued stores execute in this one
            // call.
            builder.RunMigrations();
        }

        private void ConfigureAllMigrations(string dbProvider)
        {
            // All adds Identity, Configuration and Operational in that order, then the five
            // AdminUI stores, for eight additions in total.
            builder.AddMigration(MigrationType.Identity, dbProvider, GetConnectionCreator(MigrationType.Identity), insertMigrationHistory)
                .AddMigration(MigrationType.Configuration, dbProvider, GetConnectionCreator(MigrationType.Configuration), insertMigrationHistory)
                .AddMigration(MigrationType.Operational, dbProvider, GetConnectionCreator(MigrationType.Operational), insertMigrationHistory);
            AddAdminUIMigrationsToBuilder(dbProvider);
        }

        private void ConfigureIdentityOnlyMigrations(string dbProvider)
        {
            // IdentityOnly adds Identity plus the AdminUI stores but not Configuration or
            // Operational, which is why it warns beforehand.
            logger.LogWarning("This migration will fail if your database does not contain Identity Server schema");
            builder.AddMigration(MigrationType.Identity, dbProvider, GetConnectionCreator(MigrationType.Identity), insertMigrationHistory);
            AddAdminUIMigrationsToBuilder(dbProvider);
        }

        private void ConfigureIdentityServerOnlyMigrations(string dbProvider)
        {
            // IdentityServerOnly adds Configuration and Operational plus the AdminUI stores,
            // leaving out Identity.
            builder.AddMigration(MigrationType.Configuration, dbProvider, GetConnectionCreator(MigrationType.Configuration), insertMigrationHistory)
                .AddMigration(MigrationType.Operational, dbProvider, GetConnectionCreator(MigrationType.Operational), insertMigrationHistory);
            AddAdminUIMigrationsToBuilder(dbProvider);
        }

        /// <summary>
        /// Called by every aggregate option, so these five stores are queued by All, IdentityOnly,
        /// IdentityServerOnly and AdminUI alike.
        /// </summary>
        private void AddAdminUIMigrationsToBuilder(string dbProvider)
        {
            // CydetraDynamicAuthentication is not in this set. It is queued only when requested by
            // name.
            builder.AddMigration(MigrationType.ExtendedConfiguration, dbProvider, GetConnectionCreator(MigrationType.ExtendedConfiguration), insertMigrationHistory)
                .AddMigration(MigrationType.Audit, dbProvider, GetConnectionCreator(MigrationType.Audit), insertMigrationHistory)
                .AddMigration(MigrationType.Saml, dbProvider, GetConnectionCreator(MigrationType.Saml), insertMigrationHistory)
                .AddMigration(MigrationType.WsFed, dbProvider, GetConnectionCreator(MigrationType.WsFed), insertMigrationHistory)
                .AddMigration(MigrationType.DataProtection, dbProvider, GetConnectionCreator(MigrationType.DataProtection), insertMigrationHistory);
        }

        /// <summary>
        /// Aggregate names such as All or AdminUI fall to the discard arm and throw at once, not
        /// lazily like the cast failures. Run never passes them here, because its own switch
        /// handles them first.
        /// </summary>
        private Func<IBaseDatabaseConnectionFactory, System.Data.Common.DbConnection> GetConnectionCreator(MigrationType migrationType)
        {
            // This returns a lambda, so the factory is cast only when the builder invokes it.
            // Every store except AspNetIdentity and DataProtectionKey needs
            // IDuendeDbConnectionFactory. MissingDependencyException is thrown at call time if the
            // factory is not one or the create call yields null. IdentityServer, DuendeEntity,
            // SAML, WS-Fed and CydetraDynamicAuthentication all share the IdentityServer connection.
            return migrationType switch
            {
                MigrationType.Configuration or MigrationType.ExtendedConfiguration or MigrationType.Saml or MigrationType.WsFed or MigrationType.CydetraDynamicAuth
                    => factory => (factory as IDuendeDbConnectionFactory)?.CreateIdentityServerConnection(true) ?? throw new Cydetra.Enforcer.AspNetCore.MissingDependencyException(),
                MigrationType.Operational => factory => (factory as IDuendeDbConnectionFactory)?.CreateOperationalConnection(true) ?? throw new Cydetra.Enforcer.AspNetCore.MissingDependencyException(),
                MigrationType.Identity => factory => factory.CreateIdentityConnection(true),
                MigrationType.Audit => factory => (factory as IDuendeDbConnectionFactory)?.CreateAuditRecordsConnection(true) ?? throw new Cydetra.Enforcer.AspNetCore.MissingDependencyException(),
                MigrationType.DataProtection => factory => factory.CreateDataProtectionConnection(true),

                _ => throw new InvalidMigrationException($"Invalid migration type: {migrationType}")
            };
        }
    }
}

/*
 * Decides whether a database already holds a given schema type by comparing the expected tables,
 * built from the EF model, with the tables and columns the database reports. If the database's
 * applied migrations include the initial migration, the method returns early without comparing. An
 * empty database, or one sharing no table name with the expected schema, counts as absent.
 * Otherwise each expected table and column must exist, ignoring case, and each missing one adds an
 * error message. Extra tables or columns in the database are not reported.
 */
using System.Collections.Generic;
using System.Linq;
using GalviZa.Manager.UI.DatabaseTools.MigrationRunner;

namespace GalviZa.Manager.UI.DatabaseTools.SchemaCheck
{
    public class SchemaChecker : ISchemaChecker
    {
        private readonly IProvideMigrationDbContexts dbContextsMap;
        private readonly IEfSchemaService efSchemaService;
        private readonly IDbSchemaService dbSchemaService;
        private readonly IDbContextInitialMigrationStaticMap initialMigrationMap;

        public SchemaChecker(IProvideMigrationDbContexts dbContextsMap, IEfSchemaService efSchemaService, 
            IDbSchemaService dbSchemaService, IDbContextInitialMigrationStaticMap initialMigrationMap)
        {
            this.dbContextsMap = dbContextsMap ?? throw new ArgumentNullException(nameof(dbContextsMap));
            this.efSchemaService = efSchemaService ?? throw new ArgumentNullException(nameof(efSchemaService));
            this.dbSchemaService = dbSchemaService ?? throw new ArgumentNullException(nameof(dbSchemaService));
            this.initialMigrationMap = initialMigrationMap ?? throw new ArgumentNullException(nameof(initialMigrationMap));
        }

        public ISchemaValidationResult ValidateSchema(IDatabaseConnectionDetails dbDetails)
        {
            if (dbDetails == null)
            {
                throw new ArgumentNullException(nameof(dbDetails));
            }
            var appliedMigrations = dbSchemaService.GetAppliedMigrations(dbDetails);
            var initialMigrationName = efSchemaService.GetInitialMigrationForContext(dbDetails, dbContextsMap, initialMigrationMap);
            // Substring match: an applied migration id counts if it contains the initial migration
            // name anywhere.
            if (appliedMigrations.Any(x => x.Contains(initialMigrationName)))
            {
                return SchemaValidationResult.ContainsInitialMigration(dbDetails.SchemaType);
            }
            var errorMessages = new List<string>();
            var dbContextToTestAgainst = efSchemaService.GenerateSchema(dbDetails, dbContextsMap)?.ToList();
            var currentDbSchema = dbSchemaService.GenerateCurrentSchema(dbDetails)?.ToList();
            // An empty expected schema throws as well, not only a null one.
            if (dbContextToTestAgainst == null || !dbContextToTestAgainst.Any())
            {
                throw new ArgumentNullException(nameof(dbContextToTestAgainst));
            }
            if (currentDbSchema == null || !currentDbSchema.Any())
            {
                return SchemaValidationResult.DoesNotExist(dbDetails.SchemaType);
            }
            // A database holding only tables from another application shares no name with the
            // expected set, so it is reported as absent rather than invalid.
            var currentTableNames = currentDbSchema.Select(x => x.Name).ToList();
            var checkingSchemaTableNames = dbContextToTestAgainst.Select(x => x.Name).ToList();
            // This overlap test ignores case, matching the per-table checks below.
            if (!currentTableNames.Any(x => checkingSchemaTableNames.Contains(x, StringComparer.CurrentCultureIgnoreCase)))
            {
                return SchemaValidationResult.DoesNotExist(dbDetails.SchemaType);
            }
            foreach (var table in dbContextToTestAgainst)
            {
                // A missing table skips its column checks, so it adds one message rather than one
                // per column.
                if (currentDbSchema.Any(x => string.Equals(x.Name, table.Name, StringComparison.CurrentCultureIgnoreCase)) == false)
                {
                    errorMessages.Add("Database does not contain table " + table.Name);
                    continue;
                }
                // Single throws if the database lists two tables whose names differ only by case,
                // since both match the expected name.
                var currentTable = currentDbSchema.Single(x => string.Equals(x.Name, table.Name, StringComparison.CurrentCultureIgnoreCase));
                foreach (var column in table.Columns)
                {
                    if (currentTable.Columns.Any(x => string.Equals(x.Name, column.Name, StringComparison.CurrentCultureIgnoreCase)) == false)
                    {
                        errorMessages.Add("Database table " + currentTable.Name + " does not contain column " + column.Name);
                    }
                }
            }
            if (errorMessages.Count == 0)
            {
                return SchemaValidationResult.Valid(dbDetails.SchemaType);
            }
            // The runner logs each of these messages when it rejects an existing invalid schema.
            return SchemaValidationResult.Invalid(dbDetails.SchemaType, errorMessages);
        }
    }
}

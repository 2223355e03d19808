/*
 * Decides whether a database holds the schema an EF context expects. It first asks the database
 * service for applied migrations and the EF service for the context's initial migration, and stops
 * early if that migration is already applied. Otherwise it builds the expected schema from the EF
 * model and the live schema from the database. It then reports the schema as missing, valid, or
 * invalid, with one message per missing table or column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalviZa.Manager.Api.MigrationRunner.SchemaCheck
{
    public class SchemaChecker : ISchemaChecker
    {
        private readonly IProvideMigrationDbContexts dbContextsMap;
        private readonly IEfSchemaService efSchemaService;
        private readonly IDbSchemaService dbSchemaService;
        private readonly IDbContextInitialMigrationStaticMap initialMigrationMap;

        public SchemaChecker(IProvideMigrationDbContexts dbContextsMap, IEfSchemaService efSchemaService, IDbSchemaService dbSchemaService, IDbContextInitialMigrationStaticMap initialMigrationMap)
        {
            this.dbContextsMap = dbContextsMap ?? throw new ArgumentNullException(nameof(dbContextsMap));
            this.efSchemaService = efSchemaService ?? throw new ArgumentNullException(nameof(efSchemaService));
            this.dbSchemaService = dbSchemaService ?? throw new ArgumentNullException(nameof(dbSchemaService));
            this.initialMigrationMap = initialMigrationMap ?? throw new ArgumentNullException(nameof(initialMigrationMap));
        }

        public async Task<ISchemaValidationResult> ValidateSchema(IDatabaseConnectionDetails dbDetails)
        {
            if (dbDetails == null)
            {
                throw new ArgumentNullException(nameof(dbDetails));
            }
            
            var appliedMigrations = await dbSchemaService.GetAppliedMigrations(dbDetails);

            var initialMigrationForContext = efSchemaService.GetInitialMigrationForContext(dbDetails, dbContextsMap, initialMigrationMap);

            // Matching is by substring, so an applied name like "20200101_InitialCreate" counts
            // when the initial migration is "InitialCreate"; the result then has Exists false and
            // no comparison runs.
            if (appliedMigrations.Any(x => x.Contains(initialMigrationForContext)))
            {
                return SchemaValidationResult.ContainsInitialMigration(dbDetails.SchemaType);
            }
            
            var validationErrors = new List<string>();

            var checkingSchema = efSchemaService.GenerateSchema(dbDetails, dbContextsMap)?.ToList();
            var currentSchema = dbSchemaService.GenerateCurrentSchema(dbDetails)?.ToList();

            // An empty expected schema is a setup error and throws, while an empty live schema
            // below just means the schema does not exist.
            if (checkingSchema == null || !checkingSchema.Any())
            {
                throw new ArgumentNullException("dbContextToTestAgainst");
            }

            if (currentSchema == null || !currentSchema.Any())
            {
                return SchemaValidationResult.DoesNotExist(dbDetails.SchemaType);
            }

            var currentSchemaTableNames = currentSchema.Select(x => x.Name).ToList();

            var checkingSchemaTableNames = checkingSchema.Select(x => x.Name).ToList();
            
            // If none of the live table names is an expected one, the database is reported as not
            // holding this schema rather than as invalid. EfSchemaService and DbSchemaService both
            // lowercase names, so this case-sensitive Contains still matches.
            if (!currentSchemaTableNames.Any(x => checkingSchemaTableNames.Contains(x)))
            {
                return SchemaValidationResult.DoesNotExist(dbDetails.SchemaType);
            }

            // Example: expected clients(id, clientid) and clientscopes(id) against live
            // clients(id) gives two errors, missing table clientscopes and missing column clientid
            // in clients, and an Invalid result.
            foreach (var table in checkingSchema)
            {
                if (!currentSchema.Any(x => string.Equals(x.Name, table.Name, StringComparison.CurrentCultureIgnoreCase)))
                {
                    validationErrors.Add("Database does not contain table " + table.Name);
                    continue;
                }

                // The live list may hold the name twice, e.g. one table name in two schemas, since
                // only MySQL rows are filtered by database. A column counts if any of them has it.
                var currentTables = currentSchema.Where(x => string.Equals(x.Name, table.Name, StringComparison.CurrentCultureIgnoreCase)).ToList();
                var currentTable = currentTables.First();

                foreach (var column in table.Columns)
                {
                    if (!currentTables.Any(t => t.Columns.Any(x => string.Equals(x.Name, column.Name, StringComparison.CurrentCultureIgnoreCase))))
                    {
                        // The message uses the live table's name, taken from the first match.
                        validationErrors.Add("Database table " + currentTable.Name + " does not contain column " + column.Name);
                    }
                }
            }

            if (validationErrors.Count == 0)
            {
                return SchemaValidationResult.Valid(dbDetails.SchemaType);
            }
            
            return SchemaValidationResult.Invalid(dbDetails.SchemaType, validationErrors);
        }
    }
}

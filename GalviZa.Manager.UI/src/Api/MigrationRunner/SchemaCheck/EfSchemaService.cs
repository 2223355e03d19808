/*
 * Builds the expected schema from an EF Core model and looks up a context's initial migration.
 * Subclasses choose the context through GetTargetDbContext. Both public methods call it with the
 * same connection details and context map, so schema and initial migration are taken from the
 * context it selects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace GalviZa.Manager.Api.MigrationRunner.SchemaCheck
{
    public abstract class EfSchemaService : IEfSchemaService
    {
        protected abstract DbContext GetTargetDbContext(IDatabaseConnectionDetails dbDetails,
            IProvideMigrationDbContexts dbContextMap);
        
        public IEnumerable<TableSchemaInformation> GenerateSchema(IDatabaseConnectionDetails dbDetails, IProvideMigrationDbContexts dbContextMap)
        {
            if (dbDetails == null)
            {
                throw new ArgumentNullException(nameof(dbDetails));
            }

            if (dbContextMap == null)
            {
                throw new ArgumentNullException(nameof(dbContextMap));
            }

            var targetDbContext = GetTargetDbContext(dbDetails, dbContextMap);

            if (targetDbContext is null)
            {
                throw new NullReferenceException("Null Database Context");
            }
            
            // Each entity type in the model yields one expected table; an empty model throws
            // rather than returning an empty schema.
            var entities = targetDbContext.Model.GetEntityTypes();

            if (entities == null || !entities.Any())
            {
                throw new Exception($"No entities in benchmark database schema {dbDetails.SchemaType}");
            }

            var tableSchemaResults = new List<TableSchemaInformation>();

            foreach (var entity in entities)
            {
                // Table names are lowercased so they can be compared with the lowercased names
                // read from the live database.
                var tableName = entity.GetTableName()
                    .ToLower();

                var columnResults = new List<ColumnSchemaInformation>();

                foreach (var property in entity.GetProperties())
                {
                    // Expected columns come from property names, lowercased, so each one matches a
                    // live column only under that same name.
                    columnResults.Add(new ColumnSchemaInformation(property.Name.ToLower()));
                }

                tableSchemaResults.Add(new TableSchemaInformation(tableName, columnResults));
            }

            return tableSchemaResults;
        }

        public string GetInitialMigrationForContext(IDatabaseConnectionDetails dbDetails,
            IProvideMigrationDbContexts dbContextMap,
            IDbContextInitialMigrationStaticMap initialMigrationMap)
        {
            if (dbDetails == null)
            {
                throw new ArgumentNullException(nameof(dbDetails));
            }

            if (dbContextMap == null)
            {
                throw new ArgumentNullException(nameof(dbContextMap));
            }
            
            var targetDbContext = GetTargetDbContext(dbDetails, dbContextMap);
            
            // The lookup is handed entirely to the map, keyed by the chosen context.
            return initialMigrationMap.GetInitialMigrationForContext(targetDbContext);
        }
    }
}

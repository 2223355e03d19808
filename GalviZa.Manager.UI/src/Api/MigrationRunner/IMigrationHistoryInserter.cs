/*
 * Inserts migration history for a DbContext and schema type, and reads back the history keys
 * already stored for a database.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalviZa.Manager.Api.MigrationRunner.SchemaCheck;

namespace GalviZa.Manager.Api.MigrationRunner;

public interface IMigrationHistoryInserter
{
    Task InsertHistory(DbContext dbContext, string provider, MigrationType schemaType, string connectionString);

    Task<List<string>> GetExistingMigrationHistoryKeys(DatabaseType dbType, string connectionString);

}

/*
 * Uses connection details to produce the current table schema information and the names of the
 * applied migrations.
 */
using System.Collections.Generic;

namespace GalviZa.Manager.UI.DatabaseTools.SchemaCheck;

public interface IDbSchemaService
{
    IEnumerable<TableSchemaInformation> GenerateCurrentSchema(IDatabaseConnectionDetails dbDetails);
    IEnumerable<string> GetAppliedMigrations(IDatabaseConnectionDetails dbDetails);
}

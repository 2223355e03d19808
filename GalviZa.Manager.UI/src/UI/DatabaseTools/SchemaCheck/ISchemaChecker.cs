/*
 * Validates a database schema from its connection details and returns a result describing the
 * outcome.
 */
namespace GalviZa.Manager.UI.DatabaseTools.SchemaCheck;

public interface ISchemaChecker
{
    ISchemaValidationResult ValidateSchema(IDatabaseConnectionDetails dbDetails);
}

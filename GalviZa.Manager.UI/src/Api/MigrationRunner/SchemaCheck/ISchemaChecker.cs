/*
 * Asynchronously validates a database schema, reporting whether it exists, whether it is valid,
 * and any errors.
 */
using System.Threading.Tasks;

namespace GalviZa.Manager.Api.MigrationRunner.SchemaCheck
{
    public interface ISchemaChecker
    {
        Task<ISchemaValidationResult> ValidateSchema(IDatabaseConnectionDetails dbDetails);
    }
}

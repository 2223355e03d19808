/*
 * Result of one schema check: whether the schema exists, whether it is valid, its error messages
 * and the schema type name.
 */
using System.Collections.Generic;

namespace GalviZa.Manager.Api.MigrationRunner.SchemaCheck
{
    public interface ISchemaValidationResult
    {
        bool Exists { get; }
        bool IsValid { get; }
        IEnumerable<string> ErrorMessages { get; }

        string SchemaType { get; }

    }
}

/*
 * Result of a schema check: whether the schema exists, whether it is valid, any error messages,
 * and the schema type held as a string rather than a MigrationType.
 */
using System.Collections.Generic;

namespace GalviZa.Manager.UI.DatabaseTools.SchemaCheck;

public interface ISchemaValidationResult
{
    bool Exists { get; }
    bool IsValid { get; }
    IEnumerable<string> ErrorMessages { get; }
    string SchemaType { get; }
}

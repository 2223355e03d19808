/*
 * Carries the outcome of a schema check. The private constructor means instances come only from
 * the four factory methods, each fixing IsValid and Exists. ErrorMessages is set only by Invalid,
 * and SchemaType holds the enum member's name as text.
 */
using System.Collections.Generic;

namespace GalviZa.Manager.Api.MigrationRunner.SchemaCheck
{
    public class SchemaValidationResult : ISchemaValidationResult
    {
        public bool IsValid { get; private set; }
        
        public bool Exists { get; private set; }

        public IEnumerable<string> ErrorMessages { get; set; }

        public string SchemaType { get; set; }

        private SchemaValidationResult()
        {

        }

        public static SchemaValidationResult Valid(MigrationType schemaType)
        {
            return new SchemaValidationResult()
            {
                IsValid = true,
                Exists = true,
                SchemaType = schemaType.ToString()
            };
        }

        public static SchemaValidationResult DoesNotExist(MigrationType schemaType)
        {
            // A missing schema still counts as valid, with Exists false.
            return new SchemaValidationResult()
            {
                IsValid = true,
                Exists = false,
                SchemaType = schemaType.ToString()
            };
        }

        public static SchemaValidationResult ContainsInitialMigration(MigrationType schemaType)
        {
            // Sets the same flags as DoesNotExist, so IsValid and Exists alone do not tell these
            // two outcomes apart.
            return new SchemaValidationResult()
            {
                IsValid = true,
                Exists = false,
                SchemaType = schemaType.ToString()
            };
        }

        public static SchemaValidationResult Invalid(MigrationType schemaType, IEnumerable<string> errorMessages)
        {
            return new SchemaValidationResult()
            {
                IsValid = false,
                Exists = true,
                SchemaType = schemaType.ToString(),
                ErrorMessages = errorMessages
            };
        }
    }
}

/*
 * Error keys for import validation: a null import, a wrong version, or a general validation
 * failure.
 */
namespace GalviZa.Manager.Models
{
    public static class ImportErrorConstants
    {
        public static readonly string ImportNull = "ValidateImportError.ImportNull";

        public static readonly string WrongVersion = "ValidateImportError.WrongVersion";

        public static readonly string ValidateImport = "ValidateImportError.ValidateImport";
    }
}

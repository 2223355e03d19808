/*
 * String keys naming import validation failures, each built as "ValidateImportError." plus the
 * error name.
 */
namespace GalviZa.Manager.Api.Models
{
    public static class ImportErrorConstants
    {
        public static readonly string ImportNull = "ValidateImportError.ImportNull";
        public static readonly string WrongVersion = "ValidateImportError.WrongVersion";
        public static readonly string ValidateImport = "ValidateImportError.ValidateImport";
    }
}

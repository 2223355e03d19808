/*
 * CSV extension with its leading dot, a resource identifier label, and the CSV content type.
 */
namespace GalviZa.Manager.BusinessLogic.Constants
{
    public static class CsvConstants
    {
        public const string CsvExtension = ".csv";
        public const string CsvResourceIdentifier = "CSV File";
        public const string CsvContentType = "text/csv";
    }
}

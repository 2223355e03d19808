/*
 * Carries one column name; SchemaChecker compares it case-insensitively against the database's
 * columns.
 */
namespace GalviZa.Manager.UI.DatabaseTools.SchemaCheck
{
    public class ColumnSchemaInformation
    {
        public string Name { get; }

        public ColumnSchemaInformation(string name)
        {
            Name = name;
        }
    }
}

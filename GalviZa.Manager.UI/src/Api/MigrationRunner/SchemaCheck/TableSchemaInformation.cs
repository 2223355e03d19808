/*
 * Holds a table name with its columns, used both for the expected schema built from EF and for the
 * live schema read from the database; the producers lowercase all names.
 */
namespace GalviZa.Manager.Api.MigrationRunner.SchemaCheck
{
    public class TableSchemaInformation
    {
        public string Name { get; }
        public System.Collections.Generic.List<ColumnSchemaInformation> Columns { get; }

        public TableSchemaInformation(string name, System.Collections.Generic.List<ColumnSchemaInformation> columns)
        {
            Name = name;
            Columns = columns;
        }
    }

    public class ColumnSchemaInformation
    {
        public string Name { get; }

        public ColumnSchemaInformation(string name)
        {
            Name = name;
        }
    }
}

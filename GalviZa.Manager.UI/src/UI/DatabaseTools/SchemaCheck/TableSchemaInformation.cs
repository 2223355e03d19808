/*
 * Pairs a table name with its columns; SchemaChecker matches both against the live database,
 * ignoring case.
 */
using System.Collections.Generic;

namespace GalviZa.Manager.UI.DatabaseTools.SchemaCheck
{
    public class TableSchemaInformation
    {
        public string Name { get; }
        public List<ColumnSchemaInformation> Columns { get; }

        public TableSchemaInformation(string name, List<ColumnSchemaInformation> columns)
        {
            Name = name;
            Columns = columns;
        }
    }
}

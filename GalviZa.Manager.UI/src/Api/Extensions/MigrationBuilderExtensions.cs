/*
 * Lets an EF Core migration run a SQL script embedded in the assembly, read whole as one string
 * and queued through MigrationBuilder.Sql.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using System.IO;

namespace GalviZa.Manager.Api.Extensions
{
    public static class MigrationBuilderExtensions
    {
        public static void SqlFromEmbeddedResource(this MigrationBuilder migrationBuilder, string resourceName)
        {
            // Lookup uses the assembly holding this class, and resourceName must be the full
            // manifest name.
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            using (var file = new StreamReader(stream))
            {
                var sqlData = file.ReadToEnd();
                migrationBuilder.Sql(sqlData);
            }
        }
    }
}

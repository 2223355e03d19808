/*
 * Lets a migration run SQL kept as an embedded resource of the executing assembly.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using System.IO;
using System.Reflection;

namespace GalviZa.Manager.Extensions
{
    public static class MigrationBuilderExtensions
    {
        public static void SqlFromEmbeddedResource(this MigrationBuilder migrationBuilder, string resourceName)
        {
            var assembly = Assembly.GetExecutingAssembly();

            // resourceName must be the full manifest resource name, namespace prefix included.
            using var stream = assembly.GetManifestResourceStream(resourceName);
            using var reader = new StreamReader(stream);

            string sql = reader.ReadToEnd();
            migrationBuilder.Sql(sql);
        }
    }
}

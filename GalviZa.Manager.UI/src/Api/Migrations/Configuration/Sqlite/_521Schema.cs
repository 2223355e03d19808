/*
 * Registers an EF Core migration for the SQLite configuration context; the attribute identifier
 * sets its order among migrations.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviZa.Manager.Api.Migrations.Configuration.Sqlite
{
    [DbContext(typeof(SqliteConfigurationDbContext))]
    [Migration("20210519122915_521Schema")]
    public partial class _521Schema : Migration
    {
        /// <summary>
        /// EF Core creates migrations through a parameterless constructor.
        /// </summary>
        public _521Schema()
        {
        }
    }
}

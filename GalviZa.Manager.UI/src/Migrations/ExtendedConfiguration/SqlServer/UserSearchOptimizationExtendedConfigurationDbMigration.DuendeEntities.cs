/*
 * Makes no schema change in either direction.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.SqlServer
{
    public partial class UserSearchOptimizationExtendedConfigurationDbMigration : Migration
    {
        /// <summary>
        /// Empty, yet applying it still adds a row to the migration history.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }

        /// <summary>
        /// Rolling back likewise leaves the database schema unchanged.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}

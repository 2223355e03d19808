/*
 * Up and Down are both empty, so applying or reverting this migration only records it in the
 * migration history.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.PostgreSql
{
    public partial class UserSearchOptimizationExtendedConfigurationDbMigration : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}

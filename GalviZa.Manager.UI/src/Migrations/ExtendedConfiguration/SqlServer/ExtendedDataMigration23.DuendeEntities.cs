/*
 * Copies each extended record's reserved flag into the NonEditable column of the matching client,
 * API resource or identity resource row. It changes no schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.SqlServer
{
    public partial class ExtendedDataMigration23 : Migration
    {
        /// <summary>
        /// Each statement uses SQL Server's UPDATE ... FROM join form. Rows with no match in the
        /// extended table keep their current NonEditable value.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // migrate flags
            migrationBuilder.Sql(@"UPDATE [Clients]
                                    SET [NonEditable] = e.reserved
	                                from ExtendedClients e
	                                WHERE [Clients].ClientId = e.ClientId");
            // API resources are matched by Name against ApiResourceName.
            migrationBuilder.Sql(@"UPDATE [ApiResources]
                                   SET [NonEditable] = e.reserved
	                               from ExtendedApiResources e
	                               WHERE [ApiResources].Name = e.ApiResourceName");
            // Identity resources are matched by Name against IdentityResourceName.
            migrationBuilder.Sql(@"UPDATE IdentityResources
                                   SET [NonEditable] = e.reserved
	                               from ExtendedIdentityResources e
	                               WHERE IdentityResources.Name = e.IdentityResourceName");
        }

        /// <summary>
        /// Restores nothing, so after rollback the copied NonEditable values remain.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}

/*
 * Copies each Reserved flag from the Extended tables into the NonEditable column of the matching
 * Clients, ApiResources and IdentityResources rows, joining on client ID or resource name.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.PostgreSql
{
    public partial class ExtendedDataMigration23 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
			// PostgreSQL's UPDATE ... FROM acts as a join, so Clients rows with no matching
			// ExtendedClients row keep their current NonEditable value.
			migrationBuilder.Sql(
   @"UPDATE public.""Clients""
	                                SET   ""NonEditable"" = ""Reserved""
	                                From public.""ExtendedClients""
	                                WHERE ""Clients"".""ClientId"" = ""ExtendedClients"".""ClientId"";");

			// Resources are matched by name, comparing Name with ApiResourceName.
			migrationBuilder.Sql(
@"UPDATE public.""ApiResources""
	                                SET   ""NonEditable"" = ""Reserved""
	                                From public.""ExtendedApiResources""
	                                WHERE ""ApiResources"".""Name"" = ""ExtendedApiResources"".""ApiResourceName"";");

			migrationBuilder.Sql(
@"UPDATE public.""IdentityResources""
	                                SET   ""NonEditable"" = ""Reserved""
	                                From public.""ExtendedIdentityResources""
	                                WHERE ""IdentityResources"".""Name"" = ""ExtendedIdentityResources"".""IdentityResourceName"";");
		}

        /// <summary>
        /// Down is empty, so rolling back leaves the copied NonEditable values in place.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}

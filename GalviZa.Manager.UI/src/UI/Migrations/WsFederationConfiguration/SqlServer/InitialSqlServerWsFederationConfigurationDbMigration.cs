using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace GalviZa.Manager.UI.Migrations.WsFederationConfiguration.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerWsFederationConfigurationDbContext))]
    [Migration("20261213112102_InitialSqlServerWsFederationConfigurationDbMigration")]
    public partial class InitialSqlServerWsFederationConfigurationDbMigration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Created first so the foreign key on RelyingPartyClaimMappings has a table to
            // reference.
            migrationBuilder.CreateTable(
                name: "RelyingParties",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Realm = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                    TokenType = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                    SignatureAlgorithm = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                    DigestAlgorithm = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                    SamlNameIdentifierFormat = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true)
                },
                constraints: table =>
                {
                    // Identity "1, 1" is seed 1, step 1, so the first row gets Id 1, the next 2,
                    // and so on.
                    table.PrimaryKey("PK_RelyingParties", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "RelyingPartyClaimMappings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    OriginalClaimType = table.Column<string>(type: "nvarchar(250)", maxLength: 250, nullable: false),
                    NewClaimType = table.Column<string>(type: "nvarchar(250)", maxLength: 250, nullable: false),
                    RelyingPartyId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RelyingPartyClaimMappings", x => x.Id);
                    // Cascade, so deleting a relying party also deletes its claim mappings.
                    table.ForeignKey(
                        name: "FK_RelyingPartyClaimMappings_RelyingParties_RelyingPartyId",
                        column: x => x.RelyingPartyId,
                        principalTable: "RelyingParties",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // One relying party per realm. At 2 bytes per character, an nvarchar(200) key is at
            // most 400 bytes.
            migrationBuilder.CreateIndex(
                name: "IX_RelyingParties_Realm",
                table: "RelyingParties",
                column: "Realm",
                unique: true);

            // Indexes the foreign key column for lookups and cascading deletes by parent.
            migrationBuilder.CreateIndex(
                name: "IX_RelyingPartyClaimMappings_RelyingPartyId",
                table: "RelyingPartyClaimMappings",
                column: "RelyingPartyId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops the dependent table before its principal, the reverse of creation order.
            migrationBuilder.DropTable(
                name: "RelyingPartyClaimMappings");

            migrationBuilder.DropTable(
                name: "RelyingParties");
        }
    }
}

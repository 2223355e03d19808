using GalviZa.Manager.UI.Configurations.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace GalviZa.Manager.UI.Migrations.SamlConfiguration.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerSamlConfigurationDbContext))]
    [Migration("20261213112034_InitialSqlServerSamlConfigurationDbMigration")]
    public partial class InitialSqlServerSamlConfigurationDbMigration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This table is created first because the five child tables reference its Id.
            // IDENTITY(1,1) starts at 1 and steps by 1. Values are not reused after a delete or a
            // rolled-back insert, so gaps in Id are normal. The nullable bit columns can hold null
            // as well as 0 and 1.
            migrationBuilder.CreateTable(
                name: "ServiceProviders",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    EntityId = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                    EncryptionCertificate = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    SignAssertions = table.Column<bool>(type: "bit", nullable: false),
                    EncryptAssertions = table.Column<bool>(type: "bit", nullable: false),
                    RequireSamlMessageDestination = table.Column<bool>(type: "bit", nullable: false),
                    AllowIdpInitiatedSso = table.Column<bool>(type: "bit", nullable: false),
                    RequireAuthenticationRequestsSigned = table.Column<bool>(type: "bit", nullable: true),
                    NameIdentifierFormat = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                    ArtifactDeliveryBindingType = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                    RequireSignedArtifactResponses = table.Column<bool>(type: "bit", nullable: true),
                    RequireSignedArtifactResolveRequests = table.Column<bool>(type: "bit", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ServiceProviders", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "ServiceProviderArtifactResolutionServices",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Binding = table.Column<string>(type: "nvarchar(2000)", maxLength: 2000, nullable: false),
                    Location = table.Column<string>(type: "nvarchar(2000)", maxLength: 2000, nullable: false),
                    Index = table.Column<int>(type: "int", nullable: false),
                    IsDefault = table.Column<bool>(type: "bit", nullable: false),
                    ServiceProviderId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ServiceProviderArtifactResolutionServices", x => x.Id);
                    // Foreign key names are kept in full here because SQL Server allows
                    // identifiers up to 128 characters. The PostgreSQL migration shortens the same
                    // names, so a later provider-specific migration must use this provider's name.
                    table.ForeignKey(
                        name: "FK_ServiceProviderArtifactResolutionServices_ServiceProviders_ServiceProviderId",
                        column: x => x.ServiceProviderId,
                        principalTable: "ServiceProviders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "ServiceProviderAssertionConsumerServices",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Binding = table.Column<string>(type: "nvarchar(2000)", maxLength: 2000, nullable: false),
                    Location = table.Column<string>(type: "nvarchar(2000)", maxLength: 2000, nullable: false),
                    Index = table.Column<int>(type: "int", nullable: false),
                    IsDefault = table.Column<bool>(type: "bit", nullable: false),
                    ServiceProviderId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ServiceProviderAssertionConsumerServices", x => x.Id);
                    // SQL Server rejects cascade paths that form cycles or reach a table by more
                    // than one route. Each child here has only a single cascade path from
                    // ServiceProviders, so all of these cascades are accepted.
                    table.ForeignKey(
                        name: "FK_ServiceProviderAssertionConsumerServices_ServiceProviders_ServiceProviderId",
                        column: x => x.ServiceProviderId,
                        principalTable: "ServiceProviders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "ServiceProviderClaimMappings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    OriginalClaimType = table.Column<string>(type: "nvarchar(250)", maxLength: 250, nullable: false),
                    NewClaimType = table.Column<string>(type: "nvarchar(250)", maxLength: 250, nullable: false),
                    ServiceProviderId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ServiceProviderClaimMappings", x => x.Id);
                    // Deleting a provider cascades to its claim mappings. No constraint makes
                    // OriginalClaimType unique per provider, so duplicate mappings are accepted.
                    table.ForeignKey(
                        name: "FK_ServiceProviderClaimMappings_ServiceProviders_ServiceProviderId",
                        column: x => x.ServiceProviderId,
                        principalTable: "ServiceProviders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Certificate is varbinary(max) and cannot be null. A max-length column cannot be an
            // index key, so it must never be added to an index.
            migrationBuilder.CreateTable(
                name: "ServiceProviderSignCertificates",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Certificate = table.Column<byte[]>(type: "varbinary(max)", nullable: false),
                    ServiceProviderId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ServiceProviderSignCertificates", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ServiceProviderSignCertificates_ServiceProviders_ServiceProviderId",
                        column: x => x.ServiceProviderId,
                        principalTable: "ServiceProviders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Index and IsDefault carry no unique constraint, so one provider can have repeated
            // Index values or several defaults as far as the database is concerned.
            migrationBuilder.CreateTable(
                name: "ServiceProviderSingleLogoutServices",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Binding = table.Column<string>(type: "nvarchar(2000)", maxLength: 2000, nullable: false),
                    Location = table.Column<string>(type: "nvarchar(2000)", maxLength: 2000, nullable: false),
                    Index = table.Column<int>(type: "int", nullable: false),
                    IsDefault = table.Column<bool>(type: "bit", nullable: false),
                    ServiceProviderId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ServiceProviderSingleLogoutServices", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ServiceProviderSingleLogoutServices_ServiceProviders_ServiceProviderId",
                        column: x => x.ServiceProviderId,
                        principalTable: "ServiceProviders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // SQL Server does not create an index for a foreign key column automatically. These
            // indexes serve lookups of a provider's children and the cascading deletes.
            migrationBuilder.CreateIndex(
                name: "IX_ServiceProviderArtifactResolutionServices_ServiceProviderId",
                table: "ServiceProviderArtifactResolutionServices",
                column: "ServiceProviderId");

            migrationBuilder.CreateIndex(
                name: "IX_ServiceProviderAssertionConsumerServices_ServiceProviderId",
                table: "ServiceProviderAssertionConsumerServices",
                column: "ServiceProviderId");

            migrationBuilder.CreateIndex(
                name: "IX_ServiceProviderClaimMappings_ServiceProviderId",
                table: "ServiceProviderClaimMappings",
                column: "ServiceProviderId");

            // As nvarchar(200), EntityId takes at most 400 bytes as an index key, well within the
            // size limit. Widening it to nvarchar(max) would make this unique index impossible.
            // Uniqueness follows the column collation, so under a case-insensitive collation two
            // values differing only in case collide.
            migrationBuilder.CreateIndex(
                name: "IX_ServiceProviders_EntityId",
                table: "ServiceProviders",
                column: "EntityId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_ServiceProviderSignCertificates_ServiceProviderId",
                table: "ServiceProviderSignCertificates",
                column: "ServiceProviderId");

            migrationBuilder.CreateIndex(
                name: "IX_ServiceProviderSingleLogoutServices_ServiceProviderId",
                table: "ServiceProviderSingleLogoutServices",
                column: "ServiceProviderId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Child tables are dropped before ServiceProviders, the reverse of Up, because SQL
            // Server refuses to drop a table that a foreign key still references.
            migrationBuilder.DropTable(
                name: "ServiceProviderArtifactResolutionServices");

            migrationBuilder.DropTable(
                name: "ServiceProviderAssertionConsumerServices");

            migrationBuilder.DropTable(
                name: "ServiceProviderClaimMappings");

            migrationBuilder.DropTable(
                name: "ServiceProviderSignCertificates");

            migrationBuilder.DropTable(
                name: "ServiceProviderSingleLogoutServices");

            migrationBuilder.DropTable(
                name: "ServiceProviders");
        }
    }
}

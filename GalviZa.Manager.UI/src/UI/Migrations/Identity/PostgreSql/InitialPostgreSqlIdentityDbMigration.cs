using System;
using GalviZa.Manager.UI.Configurations.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace GalviZa.Manager.UI.Migrations.Identity.PostgreSql
{
    /// <inheritdoc />
    [DbContext(typeof(PostgreSqlIdentityDbContext))]
    [Migration("20261213112014_InitialPostgreSqlIdentityDbMigration")]
    public partial class InitialPostgreSqlIdentityDbMigration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Created first because EnumClaimTypeAllowedValues and AspNetUserClaims hold foreign
            // keys into it. UserEditable has a default of false, so rows inserted without that
            // column get false.
            migrationBuilder.CreateTable(
                name: "AspNetClaimTypes",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    NormalizedName = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    DisplayName = table.Column<string>(type: "text", nullable: true),
                    Description = table.Column<string>(type: "text", nullable: true),
                    Required = table.Column<bool>(type: "boolean", nullable: false),
                    Reserved = table.Column<bool>(type: "boolean", nullable: false),
                    ValueType = table.Column<int>(type: "integer", nullable: false),
                    Rule = table.Column<string>(type: "text", nullable: true),
                    RuleValidationFailureDescription = table.Column<string>(type: "text", nullable: true),
                    ConcurrencyStamp = table.Column<string>(type: "text", nullable: true),
                    UserEditable = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AspNetClaimTypes", x => x.Id);
                    // This alternate key lets AspNetUserClaims.ClaimType reference Name instead of
                    // Id. PostgreSQL accepts a foreign key only onto a primary key or unique
                    // column, so removing it breaks that reference. It also keeps exact Name
                    // values unique, separately from the NormalizedName index below.
                    table.UniqueConstraint("AK_AspNetClaimTypes_Name", x => x.Name);
                });

            // Roles and users have no foreign keys of their own, so they only need to exist before
            // the claim, login, role-link and token tables.
            migrationBuilder.CreateTable(
                name: "AspNetRoles",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: true),
                    Reserved = table.Column<bool>(type: "boolean", nullable: false),
                    Name = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    NormalizedName = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    ConcurrencyStamp = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AspNetRoles", x => x.Id);
                });

            // Only NormalizedUserName is unique here. NormalizedEmail, the name columns and the
            // two flags get plain indexes further down.
            migrationBuilder.CreateTable(
                name: "AspNetUsers",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    FirstName = table.Column<string>(type: "text", nullable: true),
                    NormalizedFirstName = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    LastName = table.Column<string>(type: "text", nullable: true),
                    NormalizedLastName = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    IsBlocked = table.Column<bool>(type: "boolean", nullable: false),
                    IsDeleted = table.Column<bool>(type: "boolean", nullable: false),
                    UserName = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    NormalizedUserName = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    Email = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    NormalizedEmail = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    EmailConfirmed = table.Column<bool>(type: "boolean", nullable: false),
                    PasswordHash = table.Column<string>(type: "text", nullable: true),
                    SecurityStamp = table.Column<string>(type: "text", nullable: true),
                    ConcurrencyStamp = table.Column<string>(type: "text", nullable: true),
                    PhoneNumber = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    PhoneNumberConfirmed = table.Column<bool>(type: "boolean", nullable: false),
                    TwoFactorEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    LockoutEnd = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    LockoutEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    AccessFailedCount = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AspNetUsers", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "EnumClaimTypeAllowedValues",
                columns: table => new
                {
                    ClaimTypeId = table.Column<string>(type: "text", nullable: false),
                    Value = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key stores each value at most once per claim type. Inserting
                    // the same pair again fails, but the same value may appear under different
                    // claim types.
                    table.PrimaryKey("PK_EnumClaimTypeAllowedValues", x => new { x.ClaimTypeId, x.Value });
                    // Deleting a claim type removes its allowed values with it.
                    table.ForeignKey(
                        name: "FK_EnumClaimTypeAllowedValues_AspNetClaimTypes_ClaimTypeId",
                        column: x => x.ClaimTypeId,
                        principalTable: "AspNetClaimTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // SerialColumn makes Id a 32-bit serial filled from a sequence, so inserts leave it
            // out.
            migrationBuilder.CreateTable(
                name: "AspNetRoleClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    RoleId = table.Column<string>(type: "text", nullable: false),
                    ClaimType = table.Column<string>(type: "text", nullable: true),
                    ClaimValue = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AspNetRoleClaims", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AspNetRoleClaims_AspNetRoles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "AspNetRoles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "AspNetUserClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    UserId = table.Column<string>(type: "text", nullable: false),
                    ClaimType = table.Column<string>(type: "character varying(256)", nullable: false),
                    ClaimValue = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AspNetUserClaims", x => x.Id);
                    // ClaimType must match an existing AspNetClaimTypes.Name exactly, so a user
                    // claim cannot carry an unregistered type. Deleting a claim type deletes every
                    // user claim of that type. No update action is set, so changing a Name that
                    // user claims still use is rejected.
                    table.ForeignKey(
                        name: "FK_AspNetUserClaims_AspNetClaimTypes_ClaimType",
                        column: x => x.ClaimType,
                        principalTable: "AspNetClaimTypes",
                        principalColumn: "Name",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a user removes that user's claims. The same cascade applies to
                    // logins, role links and tokens below.
                    table.ForeignKey(
                        name: "FK_AspNetUserClaims_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "AspNetUserLogins",
                columns: table => new
                {
                    LoginProvider = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    ProviderKey = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    ProviderDisplayName = table.Column<string>(type: "text", nullable: true),
                    UserId = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    // Keyed by provider and provider key, so one external login belongs to at most
                    // one user.
                    table.PrimaryKey("PK_AspNetUserLogins", x => new { x.LoginProvider, x.ProviderKey });
                    table.ForeignKey(
                        name: "FK_AspNetUserLogins_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "AspNetUserRoles",
                columns: table => new
                {
                    UserId = table.Column<string>(type: "text", nullable: false),
                    RoleId = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    // A user cannot hold the same role twice. The key leads with UserId, so it
                    // serves lookups by user, and lookups by role rely on
                    // IX_AspNetUserRoles_RoleId. Deleting either the role or the user removes the
                    // link.
                    table.PrimaryKey("PK_AspNetUserRoles", x => new { x.UserId, x.RoleId });
                    table.ForeignKey(
                        name: "FK_AspNetUserRoles_AspNetRoles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "AspNetRoles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_AspNetUserRoles_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "AspNetUserTokens",
                columns: table => new
                {
                    UserId = table.Column<string>(type: "text", nullable: false),
                    LoginProvider = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    Name = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    Value = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // One token per user, provider and name. Storing an existing triple again must
                    // update the row, not insert it.
                    table.PrimaryKey("PK_AspNetUserTokens", x => new { x.UserId, x.LoginProvider, x.Name });
                    table.ForeignKey(
                        name: "FK_AspNetUserTokens_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // PostgreSQL treats NULLs as distinct in a unique index, so any number of claim types
            // may leave NormalizedName null without a filter. Non-null values must be unique.
            migrationBuilder.CreateIndex(
                name: "ClaimTypeNameIndex",
                table: "AspNetClaimTypes",
                column: "NormalizedName",
                unique: true);

            // Foreign key columns are indexed so joins and cascade deletes from the parent table
            // do not scan the whole child table.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetRoleClaims_RoleId",
                table: "AspNetRoleClaims",
                column: "RoleId");

            migrationBuilder.CreateIndex(
                name: "RoleNameIndex",
                table: "AspNetRoles",
                column: "NormalizedName",
                unique: true);

            // Backs the cascade from AspNetClaimTypes.Name. Without it, deleting a claim type
            // scans every user claim.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserClaims_ClaimType",
                table: "AspNetUserClaims",
                column: "ClaimType");

            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserClaims_UserId",
                table: "AspNetUserClaims",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserLogins_UserId",
                table: "AspNetUserLogins",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserRoles_RoleId",
                table: "AspNetUserRoles",
                column: "RoleId");

            // The same two flags are indexed in both orders, so a query filtering on only
            // IsBlocked or only IsDeleted still has an index that leads with that column.
            migrationBuilder.CreateIndex(
                name: "CountIndex",
                table: "AspNetUsers",
                columns: new[] { "IsBlocked", "IsDeleted" });

            migrationBuilder.CreateIndex(
                name: "CountIndexReversed",
                table: "AspNetUsers",
                columns: new[] { "IsDeleted", "IsBlocked" });

            // Not unique: the database lets several users share a normalized email.
            migrationBuilder.CreateIndex(
                name: "EmailIndex",
                table: "AspNetUsers",
                column: "NormalizedEmail");

            migrationBuilder.CreateIndex(
                name: "FirstNameIndex",
                table: "AspNetUsers",
                column: "NormalizedFirstName");

            migrationBuilder.CreateIndex(
                name: "LastNameIndex",
                table: "AspNetUsers",
                column: "NormalizedLastName");

            // Unique among non-null values only, so users with a null NormalizedUserName do not
            // collide.
            migrationBuilder.CreateIndex(
                name: "UserNameIndex",
                table: "AspNetUsers",
                column: "NormalizedUserName",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dependent tables are dropped before the tables they reference. AspNetClaimTypes goes
            // last because both AspNetUserClaims and EnumClaimTypeAllowedValues point at it, and
            // reordering makes the drops fail on foreign keys. Indexes are dropped along with
            // their tables.
            migrationBuilder.DropTable(
                name: "AspNetRoleClaims");

            migrationBuilder.DropTable(
                name: "AspNetUserClaims");

            migrationBuilder.DropTable(
                name: "AspNetUserLogins");

            migrationBuilder.DropTable(
                name: "AspNetUserRoles");

            migrationBuilder.DropTable(
                name: "AspNetUserTokens");

            migrationBuilder.DropTable(
                name: "EnumClaimTypeAllowedValues");

            // AspNetRoles can go only after AspNetRoleClaims and AspNetUserRoles, which reference
            // it.
            migrationBuilder.DropTable(
                name: "AspNetRoles");

            migrationBuilder.DropTable(
                name: "AspNetUsers");

            migrationBuilder.DropTable(
                name: "AspNetClaimTypes");
        }
    }
}

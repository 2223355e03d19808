using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviZa.Manager.Api.Migrations.Configuration.Sqlite
{
    public partial class IdentityServerSqliteConfigurationDbMigrations : Migration
    {
    }
}

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviZa.Manager.Api.Migrations.Configuration.Sqlite
{
    [DbContext(typeof(DuendeSqliteConfigurationDbContext))]
    [Migration("20210906150547_DuendeSqliteConfigurationDbMigrations")]
    public partial class DuendeSqliteConfigurationDbMigrations : Migration
    {
    }
}

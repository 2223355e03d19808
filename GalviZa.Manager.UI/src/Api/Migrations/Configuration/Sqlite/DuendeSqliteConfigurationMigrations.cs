using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using GalviZa.Manager.Api.Context;

#nullable disable

namespace GalviZa.Manager.Api.Migrations.Configuration.Sqlite
{
    [DbContext(typeof(DuendeSqliteConfigurationDbContext))]
    [Migration("20220104131209_DuendeSqliteConfigurationMigrations")]
    public partial class DuendeSqliteConfigurationMigrations : Migration
    {
    }
}

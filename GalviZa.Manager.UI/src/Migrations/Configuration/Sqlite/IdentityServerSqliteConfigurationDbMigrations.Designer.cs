#pragma warning disable CS1591
#nullable disable

using GalviZa.Manager.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace GalviZa.Manager.Migrations.Configuration.Sqlite
{
    [DbContext(typeof(IdentityServerSqliteConfigurationDbContext))]
    [Migration("20210906150620_IdentityServerSqliteConfigurationDbMigrations")]
    public partial class IdentityServerSqliteConfigurationDbMigrations : Migration
    {
    }
}

/*
 * Lets Entity Framework Core design-time tools, such as migration commands, create a
 * SqlServerDataProtectionKeyDbContext without running the app, passing it configuration read from
 * the working directory.
 */
using GalviZa.Shared;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.Extensions.Configuration;

namespace GalviZa.Manager.Api.Hosting
{
    public class SqlServerDataProtectionKeyDesignTimeDbContextFactory : IDesignTimeDbContextFactory<SqlServerDataProtectionKeyDbContext>
    {
        public SqlServerDataProtectionKeyDbContext CreateDbContext(string[] args)
        {
            // Environment variables are added after the JSON file, so they override matching keys;
            // a missing appsettings.json is allowed because the file is optional.
            IConfiguration configuration = new ConfigurationBuilder().SetBasePath(System.IO.Directory.GetCurrentDirectory())
                                                                     .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
                                                                     .AddEnvironmentVariables()
                                                                     .Build();

            return new SqlServerDataProtectionKeyDbContext(configuration);
        }
    }
}

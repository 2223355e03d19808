/*
 * Lets Entity Framework Core design-time tools, such as migrations, build the PostgreSQL SAML
 * artifact context from settings read relative to the current working directory.
 */
using System.IO;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.Extensions.Configuration;

namespace GalviZa.Manager.Api
{
    public class PostgreSqlSamlArtifactDesignTimeDbContextFactory : IDesignTimeDbContextFactory<PostgreSqlSamlArtifactDbContext>
    {
        public PostgreSqlSamlArtifactDbContext CreateDbContext(string[] args)
        {
            // The appsettings.json file is optional, and environment variables are added after it,
            // so a matching variable overrides the file's value.
            IConfiguration config = new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile("appsettings.json", true, true)
                .AddEnvironmentVariables()
                .Build();

            return new PostgreSqlSamlArtifactDbContext(config);
        }
    }
}

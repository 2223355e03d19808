/*
 * Binds the SAML artifact store to PostgreSQL: configuration or a raw connection string becomes
 * options for the base context, and the inherited model then has its generated keys switched to
 * serial columns.
 */
using GalviZa.Shared.DbContexts;
using GalviZa.Shared.Extensions;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

using Cydetra.Saml.EntityFramework.DbContexts;

namespace GalviZa.Manager.Api
{
    public class PostgreSqlSamlArtifactDbContext : SamlArtifactDbContext
    {
        public PostgreSqlSamlArtifactDbContext(IConfiguration configuration)
            : this(configuration.ResolvePostgreSqlConnectionString("IdentityServerConnectionString"))
        {
        }
        public PostgreSqlSamlArtifactDbContext(string connectionString)
            : base(DbContextOptionsFactory<SamlArtifactDbContext>.CreatePostgreSql(connectionString))
        {
        }
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // Applied after the base mapping, so generated key values come from PostgreSQL serial
            // columns instead of identity columns.
            modelBuilder.UseSerialColumns();
        }
    }
}

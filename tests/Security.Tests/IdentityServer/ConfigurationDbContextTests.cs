using Duende.IdentityServer.EntityFramework.DbContexts;
using Duende.IdentityServer.EntityFramework.Entities;
using Duende.IdentityServer.EntityFramework.Mappers;
using Duende.IdentityServer.EntityFramework.Options;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Security.Tests.IdentityServer;

public class ConfigurationDbContextTests
{
    [Fact]
    public void A_client_stored_with_its_scopes_secrets_and_claims_reads_back_as_the_same_model()
    {
        using var connection = new SqliteConnection("Data Source=:memory:");
        connection.Open();
        var options = new DbContextOptionsBuilder<ConfigurationDbContext>().UseSqlite(connection).Options;
        using (var context = new ConfigurationDbContext(options, new ConfigurationStoreOptions()))
        {
            context.Database.EnsureCreated();
            context.Clients.Add(new Client
            {
                ClientId = "console",
                ClientName = "Console",
                AccessTokenType = 1,
                AllowedScopes = new() { new ClientScope { Scope = "openid" }, new ClientScope { Scope = "api" } },
                ClientSecrets = new() { new ClientSecret { Value = "hashed", Description = "main" } },
                Claims = new() { new ClientClaim { Type = "role", Value = "admin" } },
            });
            context.SaveChanges();
        }

        using (var context = new ConfigurationDbContext(options, new ConfigurationStoreOptions()))
        {
            var model = context.Clients
                .Include(x => x.AllowedScopes).Include(x => x.ClientSecrets).Include(x => x.Claims)
                .Single(x => x.ClientId == "console")
                .ToModel();

            Assert.Equal("Console", model.ClientName);
            Assert.Equal(Duende.IdentityServer.Models.AccessTokenType.Reference, model.AccessTokenType);
            Assert.Equal(new[] { "api", "openid" }, model.AllowedScopes.OrderBy(x => x));
            Assert.Equal(("hashed", "SharedSecret"), (model.ClientSecrets.Single().Value, model.ClientSecrets.Single().Type));
            Assert.Equal(("role", "admin"), (model.Claims.Single().Type, model.Claims.Single().Value));
        }
    }
}

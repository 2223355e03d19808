extern alias is4;

using IdentityServer4.Saml.EntityFramework.DbContexts;
using IdentityServer4.Saml.EntityFramework.Extensions;
using IdentityServer4.Saml.EntityFramework.Mappers;
using IdentityServer4.Saml.Stores.Interfaces;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using SamlService = IdentityServer4.Saml.Models.Service;
using SamlServiceProvider = IdentityServer4.Saml.Models.ServiceProvider;

namespace Security.Tests.Saml;

public class IdentityServer4SamlStoreTests
{
    [Fact]
    public async Task A_service_provider_saved_through_the_EF_store_is_found_by_entity_id_with_its_endpoints_and_claim_mapping()
    {
        // An in-memory SQLite database lives only as long as its connection stays open. One opened
        // connection is therefore handed to every context through UseSqlite, so the table written
        // in the first scope is still there in the second.
        using var connection = new SqliteConnection("Data Source=:memory:");
        connection.Open();
        var services = new ServiceCollection();
        // Builder only carries the service collection, which is all the store extension needs from
        // an IIdentityServerBuilder.
        new Builder(services).AddSamlConfigurationStore(o => o.ConfigureDbContext = b => b.UseSqlite(connection));
        using var provider = services.BuildServiceProvider();

        using (var scope = provider.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<SamlConfigurationDbContext>();
            // The in-memory database starts empty, so the schema is created from the model before
            // anything is added.
            context.Database.EnsureCreated();
            context.ServiceProviders.Add(new SamlServiceProvider
            {
                EntityId = "https://sp.localhost/saml",
                AllowIdpInitiatedSso = true,
                ClaimsMapping = new Dictionary<string, string> { ["email"] = "urn:oid:0.9.2342.19200300.100.1.3" },
                AssertionConsumerServices = { new SamlService { Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST", Location = "https://sp.localhost/saml/acs", IsDefault = true } },
                SingleLogoutServices = { new SamlService { Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect", Location = "https://sp.localhost/saml/slo" } }
            }.ToEntity());
            await context.SaveChangesAsync();
        }

        // The read runs in a second scope through the store, so it does not reuse the context that
        // added the entity.
        using (var scope = provider.CreateScope())
        {
            var store = scope.ServiceProvider.GetRequiredService<IServiceProviderStore>();
            var found = await store.FindServiceProviderByEntityIdAsync("https://sp.localhost/saml");

            Assert.Equal("https://sp.localhost/saml/acs", found.AssertionConsumerServices.Single().Location);
            Assert.Equal("https://sp.localhost/saml/slo", found.SingleLogoutServices.Single().Location);
            Assert.Equal("urn:oid:0.9.2342.19200300.100.1.3", found.ClaimsMapping["email"]);
            // The one saved provider allows IdP-initiated SSO, so exactly one is expected back.
            Assert.Single(await store.GetIdpInitiatedCompatibleSsoServiceProviders());
            // An unknown entity id gives null rather than an exception.
            Assert.Null(await store.FindServiceProviderByEntityIdAsync("https://other.localhost"));
        }
    }

    private class Builder(IServiceCollection services) : is4::Microsoft.Extensions.DependencyInjection.IIdentityServerBuilder
    {
        public IServiceCollection Services { get; } = services;
    }
}

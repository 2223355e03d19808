using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.DbContexts;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Mappers;
using Cydetra.Saml.Models;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Security.Tests.Providers;

public class SamlServiceProviderStoreTests
{
    [Fact]
    public async Task A_service_provider_with_its_endpoint_and_signing_certificate_is_stored_and_read_back()
    {
        // The in-memory database lives as long as this connection. Both contexts below use it, so
        // the second one sees what the first one saved.
        using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        var options = new DbContextOptionsBuilder<SamlConfigurationDbContext>().UseSqlite(connection).Options;
        using var rsa = RSA.Create(2048);
        var certificate = new CertificateRequest("CN=sp", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));
        using (var context = new SamlConfigurationDbContext(options))
        {
            context.Database.EnsureCreated();
            // as the import and clone jobs do: the model goes in through the mapper
            context.ServiceProviders.Add(new ServiceProvider
            {
                EntityId = "https://localhost/sp",
                AssertionConsumerServices = [new("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST", "https://localhost/sp/acs", 0, true)],
                SigningCertificates = [certificate],
                ClaimsMapping = new Dictionary<string, string> { ["email"] = "mail" }
            }.ToEntity());
            await context.SaveChangesAsync();
        }

        // A fresh context means the values come from the database, not the first context's change
        // tracker.
        using (var context = new SamlConfigurationDbContext(options))
        {
            // Every child collection is included. ToModel only sees what was loaded.
            var read = (await context.ServiceProviders
                .Include(x => x.AssertionConsumerServices).Include(x => x.ArtifactResolutionServices)
                .Include(x => x.ClaimsMapping).Include(x => x.SigningCertificates).Include(x => x.SingleLogoutServices)
                .SingleAsync(x => x.EntityId == "https://localhost/sp")).ToModel();

            Assert.Equal("https://localhost/sp/acs", Assert.Single(read.AssertionConsumerServices).Location);
            Assert.Equal(certificate.Thumbprint, Assert.Single(read.SigningCertificates).Thumbprint);
            Assert.Equal("mail", read.ClaimsMapping["email"]);
            // No encryption certificate was given, so none must come back.
            Assert.Null(read.EncryptionCertificate);
        }
    }
}

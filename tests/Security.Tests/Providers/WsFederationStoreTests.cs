using Cydetra.WsFederation.EntityFramework.DbContexts;
using Cydetra.WsFederation.EntityFramework.Entities;
using Cydetra.WsFederation.EntityFramework.Mappers;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Xunit;
using RelyingPartyModel = Cydetra.WsFederation.Models.RelyingParty;

namespace Security.Tests.Providers;

public class WsFederationStoreTests : IDisposable
{
    /// <summary>
    /// One open in-memory connection is kept per test instance. The schema and rows last until
    /// Dispose.
    /// </summary>
    private readonly SqliteConnection connection = new("DataSource=:memory:");

    public WsFederationStoreTests()
    {
        connection.Open();
        using var context = NewContext();
        context.Database.EnsureCreated();
    }

    public void Dispose() => connection.Dispose();

    private WsFederationConfigurationDbContext NewContext() =>
        new(new DbContextOptionsBuilder<WsFederationConfigurationDbContext>().UseSqlite(connection).Options);

    /// <summary>
    /// A fresh context reads what is stored. ClaimMapping must be included or it comes back empty.
    /// The result is null for an unknown realm.
    /// </summary>
    private async Task<RelyingParty> Find(string realm)
    {
        using var context = NewContext();
        return await context.RelyingParties.Include(x => x.ClaimMapping).FirstOrDefaultAsync(x => x.Realm == realm);
    }

    [Fact]
    public async Task A_relying_party_is_stored_and_read_back()
    {
        var model = new RelyingPartyModel
        {
            Realm = "urn:app", TokenType = "urn:oasis:names:tc:SAML:2.0:assertion",
            ClaimMapping = new Dictionary<string, string> { ["email"] = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress" }
        };
        using (var context = NewContext())
        {
            context.RelyingParties.Add(model.ToEntity());
            await context.SaveChangesAsync();
        }

        var read = RelyingPartyMappers.ToModel(await Find("urn:app"));

        Assert.Equal(model.TokenType, read.TokenType);
        // Dictionaries are compared by their key/value pairs.
        Assert.Equal(model.ClaimMapping, read.ClaimMapping);
    }

    [Fact]
    public async Task Replacing_the_claim_mappings_of_a_stored_relying_party_drops_the_old_ones()
    {
        using (var context = NewContext())
        {
            context.RelyingParties.Add(new RelyingParty { Realm = "urn:app", ClaimMapping = [new() { OriginalClaimType = "sub", NewClaimType = "nameid" }] });
            await context.SaveChangesAsync();
        }

        // The stored row is loaded with its mappings, and the collection is replaced. Saving must
        // delete the old mapping rows rather than keep them beside the new one; Single checks
        // that.
        using (var context = NewContext())
        {
            var stored = await context.RelyingParties.Include(x => x.ClaimMapping).SingleAsync();
            stored.ClaimMapping = [new() { OriginalClaimType = "email", NewClaimType = "mail" }];
            context.RelyingParties.Update(stored);
            await context.SaveChangesAsync();
        }

        Assert.Equal("email", Assert.Single((await Find("urn:app")).ClaimMapping).OriginalClaimType);
    }
}

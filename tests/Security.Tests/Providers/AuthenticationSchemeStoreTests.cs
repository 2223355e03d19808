using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.DynamicAuthenticationProviders.Stores;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using SchemeContexts = Cydetra.DynamicAuthenticationProviders.EntityFramework.IDbContextFactory<Cydetra.DynamicAuthenticationProviders.EntityFramework.AuthenticationSchemeDbContext<Cydetra.DynamicAuthenticationProviders.EntityFramework.SerializedDynamicAuthenticationScheme>>;

namespace Security.Tests.Providers;

public class AuthenticationSchemeStoreTests : IDisposable
{
    /// <summary>
    /// An in-memory SQLite database lives only while this connection stays open. Every context
    /// shares it, so the schema and rows persist across contexts.
    /// </summary>
    private readonly SqliteConnection connection = new("DataSource=:memory:");
    private readonly ServiceProvider provider;

    public AuthenticationSchemeStoreTests()
    {
        connection.Open();
        var services = new ServiceCollection().AddLogging().AddOptions();
        // The store's contexts are all registered on the one shared connection.
        new DynamicAuthenticationBuilder(services).AddEntityFrameworkStore(o => o.UseSqlite(connection));
        provider = services.BuildServiceProvider();
        // xUnit makes a new instance per test, so each test gets its own empty database.
        using var context = Contexts.CreateContext();
        context.Database.EnsureCreated();
    }

    private SchemeContexts Contexts => provider.GetRequiredService<SchemeContexts>();

    public void Dispose()
    {
        provider.Dispose();
        connection.Dispose();
    }

    [Fact]
    public async Task An_oidc_scheme_is_stored_and_read_back()
    {
        var store = provider.GetRequiredService<IAuthenticationSchemeStore>();
        var options = new OpenIdConnectOptions { Authority = "https://localhost:5001", ClientId = "console", ClientSecret = "secret", CallbackPath = "/signin-corp" };
        options.Scope.Add("email");

        // The options are stored serialized and rebuilt on read, so each property asserted below
        // has survived that round trip.
        await store.AddScheme(new DynamicAuthenticationScheme("oidc-1", "Corporate", typeof(OpenIdConnectHandler), options));
        var scheme = await store.GetScheme("oidc-1");

        Assert.Equal(typeof(OpenIdConnectHandler), scheme.HandlerType);
        Assert.Equal("Corporate", scheme.DisplayName);
        var read = Assert.IsType<OpenIdConnectOptions>(scheme.Options);
        Assert.Equal(("https://localhost:5001", "console", "secret"), (read.Authority, read.ClientId, read.ClientSecret));
        Assert.Equal("/signin-corp", read.CallbackPath.Value);
        Assert.Contains("email", read.Scope);
    }

    [Fact]
    public async Task A_saml_scheme_is_stored_and_read_back()
    {
        var store = provider.GetRequiredService<IAuthenticationSchemeStore>();
        using var rsa = RSA.Create(2048);
        using var certificate = new CertificateRequest("CN=sp", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));
        var options = new Saml2pAuthenticationOptions
        {
            ServiceProviderOptions = new SpOptions { EntityId = "https://localhost/sp", SigningCertificate = certificate },
            IdentityProviderOptions = new IdpOptions
            {
                EntityId = "https://localhost/idp",
                SingleSignOnEndpoint = new SamlEndpoint("https://localhost/idp/sso", SamlBindingTypes.HttpRedirect),
                SigningCertificates = [X509CertificateLoader.LoadCertificate(certificate.RawData)]
            }
        };

        await store.AddScheme(new DynamicAuthenticationScheme("saml-1", "Partner", typeof(Saml2pAuthenticationHandler), options));
        var read = Assert.IsType<Saml2pAuthenticationOptions>((await store.GetScheme("saml-1")).Options);

        Assert.Equal("https://localhost/sp", read.ServiceProviderOptions.EntityId);
        // The service provider's certificate must come back with its private key, or it could not
        // sign.
        Assert.True(read.ServiceProviderOptions.SigningCertificate.HasPrivateKey);
        Assert.Equal("https://localhost/idp", read.IdentityProviderOptions.EntityId);
        Assert.Equal("https://localhost/idp/sso", read.IdentityProviderOptions.SingleSignOnEndpoint.Endpoint.OriginalString);
        Assert.Equal(SamlBindingTypes.HttpRedirect, read.IdentityProviderOptions.SingleSignOnEndpoint.BindingType);
        // Certificates are compared by thumbprint, since the object read back is a new instance.
        Assert.Equal(certificate.Thumbprint, Assert.Single(read.IdentityProviderOptions.SigningCertificates).Thumbprint);
    }

    [Fact]
    public async Task A_row_whose_handler_cannot_be_loaded_is_skipped()
    {
        var store = provider.GetRequiredService<IAuthenticationSchemeStore>();
        await store.AddScheme(new DynamicAuthenticationScheme("good", null, typeof(OpenIdConnectHandler), new OpenIdConnectOptions()));
        using (var context = Contexts.CreateContext())
        {
            // Raw SQL bypasses AddScheme to write a handler type that cannot be loaded.
            // ExecuteSqlAsync turns the interpolated values into parameters.
            await context.Database.ExecuteSqlAsync(
                $"INSERT INTO Schemes (Name, HandlerType, Options) VALUES ({"bad"}, {"No.Such.Handler, Nowhere"}, {"{}"})");
        }

        // An unloadable row reads as null and is left out of the list rather than throwing.
        Assert.Null(await store.GetScheme("bad"));
        Assert.Equal("good", Assert.Single(await store.GetAllSchemes()).Name);
    }
}

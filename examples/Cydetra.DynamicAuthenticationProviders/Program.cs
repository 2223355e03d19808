// Cydetra.DynamicAuthenticationProviders: the identity server's side of the providers
// that the console stores. The EF store on a SQLite file keeps one OIDC and one SAML scheme; they
// are read back and added to the host's authentication scheme provider.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.DynamicAuthenticationProviders.Stores;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SchemeContexts = Cydetra.DynamicAuthenticationProviders.EntityFramework.IDbContextFactory<Cydetra.DynamicAuthenticationProviders.EntityFramework.AuthenticationSchemeDbContext<Cydetra.DynamicAuthenticationProviders.EntityFramework.SerializedDynamicAuthenticationScheme>>;

var database = Path.Combine(Directory.CreateTempSubdirectory("dynamicproviders-").FullName, "schemes.db");
var services = new ServiceCollection().AddLogging();
services.AddAuthentication();
new DynamicAuthenticationBuilder(services).AddEntityFrameworkStore(o => o.UseSqlite($"Data Source={database}"));
using var provider = services.BuildServiceProvider();
using (var context = provider.GetRequiredService<SchemeContexts>().CreateContext())
{
    context.Database.EnsureCreated();
}

var store = provider.GetRequiredService<IAuthenticationSchemeStore>();
await store.AddScheme(new DynamicAuthenticationScheme("corporate-oidc", "Corporate", typeof(OpenIdConnectHandler),
    new OpenIdConnectOptions { Authority = "https://localhost:5001", ClientId = "console", CallbackPath = "/signin-corporate" }));
using var rsa = RSA.Create(2048);
using var certificate = new CertificateRequest("CN=idp.localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
    .CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));
await store.AddScheme(new DynamicAuthenticationScheme("partner-saml", "Partner", typeof(Saml2pAuthenticationHandler), new Saml2pAuthenticationOptions
{
    ServiceProviderOptions = new SpOptions { EntityId = "https://localhost/sp" },
    IdentityProviderOptions = new IdpOptions
    {
        EntityId = "https://localhost/idp",
        SingleSignOnEndpoint = new SamlEndpoint("https://localhost/idp/sso", SamlBindingTypes.HttpRedirect),
        SigningCertificates = [X509CertificateLoader.LoadCertificate(certificate.RawData)]
    }
}));
Console.WriteLine($"stored in {database}");

var schemes = provider.GetRequiredService<IAuthenticationSchemeProvider>();
foreach (var scheme in await store.GetAllSchemes())
{
    schemes.AddScheme(scheme);
    Console.WriteLine(scheme.Options switch
    {
        OpenIdConnectOptions oidc => $"read back {scheme.Name}: authority {oidc.Authority}, client {oidc.ClientId}, callback {oidc.CallbackPath}",
        Saml2pAuthenticationOptions saml => $"read back {scheme.Name}: identity provider {saml.IdentityProviderOptions.EntityId}, SSO {saml.IdentityProviderOptions.SingleSignOnEndpoint.Endpoint}, service provider {saml.ServiceProviderOptions.EntityId}",
        _ => $"read back {scheme.Name}"
    });
}

foreach (var scheme in await schemes.GetAllSchemesAsync())
{
    Console.WriteLine($"scheme provider: {scheme.Name} ({scheme.DisplayName}, {scheme.HandlerType.Name})");
}

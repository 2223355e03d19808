// IdentityServer4.Saml with its EF store (IdentityServer4.Saml.EntityFramework): an identity server host (the IdentityServer4
// stand-in's services, answered here by one signed-in user and one key) with the SAML plug-in, its
// service provider store on a SQLite file holding one service provider, and its middleware. It
// serves on 127.0.0.1:5211, calls the plug-in's metadata and SSO endpoints once each, prints both
// answers and stops. The plug-in checks its licence first; no key is valid here, so both are refused.
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Cydetra.AspNetCore.Authentication.Saml2p.Factories;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Generators;
using IdentityServer4.Configuration;
using IdentityServer4.Models;
using IdentityServer4.Saml.EntityFramework.DbContexts;
using IdentityServer4.Saml.EntityFramework.Extensions;
using IdentityServer4.Saml.EntityFramework.Mappers;
using IdentityServer4.Saml.Stores.Interfaces;
using IdentityServer4.Services;
using IdentityServer4.Stores;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using SamlService = IdentityServer4.Saml.Models.Service;
using SamlServiceProvider = IdentityServer4.Saml.Models.ServiceProvider;

const string url = "http://127.0.0.1:5211";
const string spEntityId = "https://sp.localhost/saml";
var database = Path.Combine(Directory.CreateTempSubdirectory("is4saml-").FullName, "saml.db");

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(url);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
new Host().Register(builder.Services);
new IdentityServerBuilder(builder.Services)
    .AddSamlPlugin(o =>
    {
        o.Licensee = "Security";
        o.LicenseKey = builder.Configuration["LicenseKey"] ?? "none";
    })
    .AddSamlConfigurationStore(o => o.ConfigureDbContext = b => b.UseSqlite($"Data Source={database}"));

var app = builder.Build();
using (var scope = app.Services.CreateScope())
{
    var context = scope.ServiceProvider.GetRequiredService<SamlConfigurationDbContext>();
    context.Database.EnsureCreated();
    context.ServiceProviders.Add(new SamlServiceProvider
    {
        EntityId = spEntityId,
        AssertionConsumerServices = { new SamlService { Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST", Location = "https://sp.localhost/saml/acs", IsDefault = true } }
    }.ToEntity());
    context.SaveChanges();
}
app.UseExceptionHandler(error => error.Run(context =>
{
    var exception = context.Features.Get<IExceptionHandlerFeature>()!.Error;
    return context.Response.WriteAsync($"{exception.GetType().FullName}: {exception.Message}");
}));
app.UseIdentityServerSamlPlugin();
await app.StartAsync();
using (var scope = app.Services.CreateScope())
{
    var found = await scope.ServiceProvider.GetRequiredService<IServiceProviderStore>().FindServiceProviderByEntityIdAsync(spEntityId);
    Console.WriteLine($"the plug-in's store ({database}) finds {found.EntityId}, ACS {found.AssertionConsumerServices.Single().Location}");
}

using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(url) };
foreach (var path in new[] { "/saml/metadata", "/saml/sso?" + await AuthnRequest() })
{
    using var response = await client.GetAsync(path);
    Console.WriteLine($"GET {path.Split('?')[0]}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
}

await app.StopAsync();

// The service provider's AuthnRequest (HTTP-Redirect binding), as Cydetra.Saml's generator makes it.
static async Task<string> AuthnRequest()
{
    var services = new ServiceCollection().AddLogging().AddSamlSpCoreRegistrations();
    using var provider = services.BuildServiceProvider();
    provider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { Request = { Scheme = "https", Host = new HostString("sp.localhost") } };
    var generator = provider.GetRequiredService<ISamlFactory<ISamlSingleSignOnRequestGenerator>>()
        .Create(new SamlSpOptions { EntityId = spEntityId, AcsPath = "/saml/acs" });
    return (await generator.CreateRedirectBindingRequest(new EntityId(spEntityId), new Uri($"{url}/saml/sso"))).QueryString;
}

/// <summary>AddIdentityServer's builder, which the plug-in and its store add their services to.</summary>
class IdentityServerBuilder(IServiceCollection services) : IIdentityServerBuilder
{
    public IServiceCollection Services { get; } = services;
}

/// <summary>The identity server's own services that the plug-in asks for: one signed-in user, one SAML client, one signing key.</summary>
class Host : IUserSession, IClientStore, IResourceStore, IProfileService, IKeyMaterialService, IPersistedGrantStore
{
    private readonly X509Certificate2 signingCertificate;
    private readonly Dictionary<string, PersistedGrant> grants = new();
    private readonly List<string> sessions = new();

    public Host()
    {
        using var rsa = RSA.Create(2048);
        var certificate = new CertificateRequest("CN=idp.localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        signingCertificate = X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }

    public void Register(IServiceCollection services) => services
        .AddSingleton<IUserSession>(this).AddSingleton<IClientStore>(this).AddSingleton<IResourceStore>(this)
        .AddSingleton<IProfileService>(this).AddSingleton<IKeyMaterialService>(this).AddSingleton<IPersistedGrantStore>(this)
        .AddSingleton(new IdentityServerOptions()).AddHttpContextAccessor().AddMemoryCache()
        .AddSingleton<Microsoft.AspNetCore.Authentication.ISystemClock, Microsoft.AspNetCore.Authentication.SystemClock>();

    public Task<ClaimsPrincipal> GetUserAsync() =>
        Task.FromResult(new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("sub", "alice"), new Claim("email", "alice@localhost") }, "pwd")));
    public Task AddClientIdAsync(string clientId) { sessions.Add(clientId); return Task.CompletedTask; }
    public Task<IEnumerable<string>> GetClientListAsync() => Task.FromResult<IEnumerable<string>>(sessions);

    public Task<Client> FindClientByIdAsync(string clientId) =>
        Task.FromResult(new Client { ClientId = clientId, ProtocolType = "saml2p", AllowedScopes = { "openid", "email" } });

    public Task<IEnumerable<IdentityResource>> FindEnabledIdentityResourcesByScopeAsync(IEnumerable<string> scopeNames) =>
        Task.FromResult<IEnumerable<IdentityResource>>(new[] { new IdentityResource { Name = "email", UserClaims = { "email" } } });

    public Task GetProfileDataAsync(ProfileDataRequestContext context)
    {
        context.IssuedClaims.AddRange(context.Subject.Claims.Where(x => context.RequestedClaimTypes.Contains(x.Type)));
        return Task.CompletedTask;
    }

    public Task IsActiveAsync(IsActiveContext context) => Task.CompletedTask;

    public Task<SigningCredentials> GetSigningCredentialsAsync(IEnumerable<string> allowedAlgorithms = null) =>
        Task.FromResult(new SigningCredentials(new X509SecurityKey(signingCertificate), SecurityAlgorithms.RsaSha256));
    public Task<IEnumerable<SecurityKeyInfo>> GetValidationKeysAsync() => Task.FromResult(Enumerable.Empty<SecurityKeyInfo>());

    public Task StoreAsync(PersistedGrant grant) { grants[grant.Key] = grant; return Task.CompletedTask; }
    public Task<PersistedGrant> GetAsync(string key) => Task.FromResult(grants.GetValueOrDefault(key));
    public Task RemoveAsync(string key) { grants.Remove(key); return Task.CompletedTask; }
}

// Cydetra.Saml.DuendeIdentityServer: an identity server host (the Duende stand-in's services,
// answered here by one signed-in user and one key) with the plug-in registered as its own code
// does it, one service provider, and one SAML dynamic provider in the host's identity provider
// store. It prints the handler options that the plug-in makes from the stored provider, serves on
// 127.0.0.1:5212, calls the plug-in's single logout endpoint once (the front-channel callback),
// prints the answer and stops. The middleware checks the licence first; no key is valid here, so
// the call is refused.
using System.Collections.Specialized;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.DuendeIdentityServer.DynamicProviders;
using Cydetra.Saml.DuendeIdentityServer.Stores;
using Duende.IdentityServer.Configuration;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Duende.IdentityServer.Stores;
using Duende.IdentityServer.Validation;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

const string url = "http://127.0.0.1:5212";
using var rsa = RSA.Create(2048);
var idpCertificate = new CertificateRequest("CN=partner-idp.localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
    .CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));
var provider = new SamlDynamicIdentityProvider
{
    Scheme = "partner-saml",
    DisplayName = "Partner",
    SamlAuthenticationOptions = new Saml2pAuthenticationOptions
    {
        ServiceProviderOptions = new SpOptions { EntityId = url },
        IdentityProviderOptions = new IdpOptions
        {
            EntityId = "https://partner-idp.localhost",
            SingleSignOnEndpoint = new SamlEndpoint("https://partner-idp.localhost/saml/sso", SamlBindingTypes.HttpRedirect),
            SigningCertificates = { X509CertificateLoader.LoadCertificate(idpCertificate.RawData) }
        }
    }
};

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(url);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
new Host(url).Register(builder.Services);
builder.Services.AddSingleton<IIdentityProviderStore>(new InMemoryIdentityProviderStore([provider]));
builder.Services.AddSingleton(new SamlIdpOptions { Licensee = "Security", LicenseKey = builder.Configuration["LicenseKey"] ?? "none" });
new IdentityServerBuilder(builder.Services)
    .AddSamlDynamicProvider()
    .AddExtensionGrantValidators()
    .AddSamlEndpointRouter()
    .AddDecoratedSamlUserInteractionService()
    .AddInMemoryServiceProviders([new Cydetra.Saml.Models.ServiceProvider { EntityId = "https://sp.localhost/saml" }]);

var app = builder.Build();
using (var scope = app.Services.CreateScope())
{
    // as during a request that uses the scheme: the options are built from the stored provider
    scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
    var options = scope.ServiceProvider.GetRequiredService<IOptionsMonitor<Saml2pAuthenticationOptions>>().Get(provider.Scheme);
    Console.WriteLine($"dynamic provider {provider.Scheme}: identity provider {options.IdentityProviderOptions.EntityId}, " +
        $"SSO {options.IdentityProviderOptions.SingleSignOnEndpoint.Endpoint} ({options.IdentityProviderOptions.SingleSignOnEndpoint.BindingType}), " +
        $"signing certificate {options.IdentityProviderOptions.SigningCertificates.Single().Subject}, service provider {options.ServiceProviderOptions.EntityId}");
}
app.UseExceptionHandler(error => error.Run(context =>
{
    var exception = context.Features.Get<IExceptionHandlerFeature>()!.Error;
    return context.Response.WriteAsync($"{exception.GetType().FullName}: {exception.Message}");
}));
app.UseIdentityServerSamlPlugin();
await app.StartAsync();

using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(url) };
using var response = await client.GetAsync("/saml/slo/callback?logoutId=1");
Console.WriteLine($"GET /saml/slo/callback: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");

await app.StopAsync();

/// <summary>AddIdentityServer's builder, which the plug-in adds its services to.</summary>
class IdentityServerBuilder(IServiceCollection services) : IIdentityServerBuilder
{
    public IServiceCollection Services { get; } = services;
}

/// <summary>The identity server's own services that the plug-in asks for: one signed-in user, its session, one signing key.</summary>
class Host(string url) : IUserSession, IClientStore, IPersistedGrantStore, IKeyMaterialService, IIssuerNameService, IServerUrls,
    IEndSessionRequestValidator, IMessageStore<LogoutMessage>, ILogoutNotificationService
{
    private readonly Dictionary<string, PersistedGrant> grants = new();
    private readonly Dictionary<string, Message<LogoutMessage>> logoutMessages = new();
    private readonly List<string> sessions = new();
    private readonly X509Certificate2 signingCertificate = CreateCertificate();

    public void Register(IServiceCollection services) => services
        .AddSingleton<IUserSession>(this).AddSingleton<IClientStore>(this).AddSingleton<IPersistedGrantStore>(this)
        .AddSingleton<IKeyMaterialService>(this).AddSingleton<IIssuerNameService>(this).AddSingleton<IServerUrls>(this)
        .AddSingleton<IEndSessionRequestValidator>(this).AddSingleton<IMessageStore<LogoutMessage>>(this).AddSingleton<ILogoutNotificationService>(this)
        .AddSingleton(TimeProvider.System).AddHttpContextAccessor()
        .AddSingleton(services => services.GetRequiredService<IOptions<IdentityServerOptions>>().Value);

    public string BasePath => "";
    public string BaseUrl => url;
    public Task<string> GetCurrentAsync() => Task.FromResult(url);

    public Task<ClaimsPrincipal> GetUserAsync() =>
        Task.FromResult(new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("sub", "alice") }, "pwd")));
    public Task AddClientIdAsync(string clientId) { sessions.Add(clientId); return Task.CompletedTask; }
    public Task<IEnumerable<string>> GetClientListAsync() => Task.FromResult<IEnumerable<string>>(sessions);

    public Task<Client> FindClientByIdAsync(string clientId) => Task.FromResult(new Client { ClientId = clientId, ProtocolType = "saml2p" });

    public Task StoreAsync(PersistedGrant grant) { grants[grant.Key] = grant; return Task.CompletedTask; }
    public Task<PersistedGrant> GetAsync(string key) => Task.FromResult(grants.GetValueOrDefault(key));
    public Task RemoveAsync(string key) { grants.Remove(key); return Task.CompletedTask; }

    public Task<SigningCredentials> GetSigningCredentialsAsync(IEnumerable<string> allowedAlgorithms = null) =>
        Task.FromResult(new SigningCredentials(new X509SecurityKey(signingCertificate), SecurityAlgorithms.RsaSha256));
    public Task<IEnumerable<SecurityKeyInfo>> GetValidationKeysAsync() => Task.FromResult(Enumerable.Empty<SecurityKeyInfo>());

    public Task<EndSessionValidationResult> ValidateAsync(NameValueCollection parameters, ClaimsPrincipal subject) =>
        Task.FromResult(new EndSessionValidationResult { ValidatedRequest = new ValidatedEndSessionRequest { Subject = subject, ClientIds = sessions } });

    public Task<string> WriteAsync(Message<LogoutMessage> message)
    {
        var id = Guid.NewGuid().ToString("N");
        logoutMessages[id] = message;
        return Task.FromResult(id);
    }
    public Task<Message<LogoutMessage>> ReadAsync(string value) => Task.FromResult(logoutMessages.GetValueOrDefault(value));

    public Task<IEnumerable<string>> GetFrontChannelLogoutNotificationsUrlsAsync(LogoutNotificationContext context) => Task.FromResult(Enumerable.Empty<string>());
    public Task<IEnumerable<BackChannelLogoutRequest>> GetBackChannelLogoutNotificationsAsync(LogoutNotificationContext context) => Task.FromResult(Enumerable.Empty<BackChannelLogoutRequest>());

    private static X509Certificate2 CreateCertificate()
    {
        using var rsa = RSA.Create(2048);
        var certificate = new CertificateRequest("CN=idp.localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }
}

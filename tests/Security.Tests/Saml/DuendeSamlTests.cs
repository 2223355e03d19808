using System.Collections.Specialized;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Cydetra.Saml;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Hosting;
using Cydetra.Saml.DuendeIdentityServer.Services;
using Cydetra.Saml.DuendeIdentityServer.Stores;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;
using Duende.IdentityServer.Configuration;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Duende.IdentityServer.Stores;
using Duende.IdentityServer.Validation;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Security.Tests.Saml;

/// <summary>
/// The Duende SAML plug-in (Cydetra.Saml.DuendeIdentityServer): a SAML request kept in the host's grant store while the user
/// signs in is found again from the login page's return URL; the single logout endpoint that
/// AddSamlEndpointRouter registers carries on a logout that the host stored.
/// </summary>
public class DuendeSamlTests
{
    private const string SpEntityId = "https://sp.localhost/saml";

    [Fact]
    public async Task The_login_return_url_leads_back_to_the_stored_request_its_client_and_acs()
    {
        // The same options instance is given to the grant service and the parser.
        var options = new SamlIdpOptions();
        var host = new Host();
        // Requests are kept through the host's grant store, and clients are resolved through the
        // host's client store.
        var grants = new SamlPersistedGrantService(new SamlPersistedGrantStore(host), new SamlClientStore(host),
            new InMemoryServiceProviderStore(new[] { new Cydetra.Saml.Models.ServiceProvider { EntityId = SpEntityId } }),
            new SamlDateTimeService(), options);
        // The returned key is what the login page carries as requestId.
        var key = await grants.StoreRequest(new ValidatedSamlMessage
        {
            Message = new SamlRequest(),
            EntityId = SpEntityId,
            BindingType = SamlBindings.HttpRedirect,
            Raw = new NameValueCollection { ["SAMLRequest"] = "request" },
            ResponseDestination = new Service(SamlBindings.HttpPost, "https://sp.localhost/saml/acs")
        });
        var parser = new SamlIdentityServerReturnUrlParser(grants, new SamlNameValueCollectionConverter(), options, NullLogger<ISamlReturnUrlParser>.Instance);

        // A relative return URL on this host is accepted.
        var request = await parser.ParseAsync("/saml/sso/login?requestId=" + Uri.EscapeDataString(key));

        Assert.Equal(SpEntityId, request.Client.ClientId);
        Assert.Equal("https://sp.localhost/saml/acs", request.RedirectUri);
        // An absolute URL on another host gives null. So does an id with no stored request.
        Assert.Null(await parser.ParseAsync("https://other.localhost/saml/sso/login?requestId=" + Uri.EscapeDataString(key)));
        Assert.Null(await parser.ParseAsync("/saml/sso/login?requestId=unknown"));
    }

    [Fact]
    public async Task The_routed_single_logout_callback_sends_a_LogoutRequest_to_the_next_service_provider_of_the_logout()
    {
        var host = new Host();
        // These option instances are the ones the routed endpoints resolve.
        var services = new ServiceCollection().AddLogging().AddSingleton(new SamlIdpOptions()).AddSingleton(new IdentityServerOptions());
        // The same Host instance is registered as every host service it implements.
        host.Register(services);
        new Builder(services).AddSamlEndpointRouter().AddInMemoryServiceProviders([new Cydetra.Saml.Models.ServiceProvider
        {
            EntityId = SpEntityId,
            SingleLogoutServices = [new Service(SamlBindings.HttpRedirect, "https://sp.localhost/saml/slo")]
        }]);
        using var provider = services.BuildServiceProvider();
        // The logout is stored the way the host would store it. Its id is the logoutId the
        // callback reads.
        var logoutId = await host.WriteAsync(new Message<LogoutMessage>(new LogoutMessage { SubjectId = "alice", ClientIds = [SpEntityId] }, DateTime.UtcNow));
        using var scope = provider.CreateScope();
        // RequestServices comes from the scope so the endpoint resolves its services as in a real
        // request.
        var context = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
        (context.Request.Method, context.Request.Path, context.Request.QueryString) = ("GET", "/saml/slo/callback", QueryString.Create("logoutId", logoutId));

        var endpoint = scope.ServiceProvider.GetRequiredService<ISamlEndpointRouter>().Find(context);
        // ProcessAsync yields a result, and executing it writes the response.
        await (await endpoint.ProcessAsync(context)).Execute(context);

        Assert.Equal(302, context.Response.StatusCode);
        // The service provider's logout service uses the redirect binding, so the LogoutRequest
        // travels in the query string.
        Assert.StartsWith("https://sp.localhost/saml/slo?SAMLRequest=", context.Response.Headers.Location.ToString());
    }

    /// <summary>
    /// This minimal builder only gives the registration extension methods a service collection to
    /// add to.
    /// </summary>
    private class Builder(IServiceCollection services) : IIdentityServerBuilder
    {
        public IServiceCollection Services { get; } = services;
    }

    /// <summary>
    /// One in-memory object answers every host service. Grants are kept by their key, and logout
    /// messages by the id WriteAsync hands out.
    /// </summary>
    private class Host : IPersistedGrantStore, IClientStore, IUserSession, IKeyMaterialService, IIssuerNameService, IServerUrls, IEndSessionRequestValidator, IMessageStore<LogoutMessage>
    {
        private readonly Dictionary<string, PersistedGrant> grants = new();
        private readonly Dictionary<string, Message<LogoutMessage>> logoutMessages = new();
        private readonly X509Certificate2 signingCertificate = X509CertificateLoader.LoadPkcs12(new CertificateRequest("CN=idp.localhost", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)).Export(X509ContentType.Pfx), null);

        public void Register(IServiceCollection services) => services
            .AddSingleton<IPersistedGrantStore>(this).AddSingleton<IClientStore>(this).AddSingleton<IUserSession>(this).AddSingleton<IKeyMaterialService>(this)
            .AddSingleton<IIssuerNameService>(this).AddSingleton<IServerUrls>(this).AddSingleton<IEndSessionRequestValidator>(this).AddSingleton<IMessageStore<LogoutMessage>>(this);

        public string BasePath => "";
        public string BaseUrl => "https://idp.localhost";
        public Task<string> GetCurrentAsync() => Task.FromResult(BaseUrl);
        /// <summary>
        /// The principal has no authenticated identity, so no user counts as signed in.
        /// </summary>
        public Task<ClaimsPrincipal> GetUserAsync() => Task.FromResult(new ClaimsPrincipal(new ClaimsIdentity()));
        public Task AddClientIdAsync(string clientId) => Task.CompletedTask;
        public Task<IEnumerable<string>> GetClientListAsync() => Task.FromResult(Enumerable.Empty<string>());
        public Task<SigningCredentials> GetSigningCredentialsAsync(IEnumerable<string> allowedAlgorithms = null) =>
            Task.FromResult(new SigningCredentials(new X509SecurityKey(signingCertificate), SecurityAlgorithms.RsaSha256));
        public Task<IEnumerable<SecurityKeyInfo>> GetValidationKeysAsync() => Task.FromResult(Enumerable.Empty<SecurityKeyInfo>());
        /// <summary>
        /// The end-session validator always returns a default result.
        /// </summary>
        public Task<EndSessionValidationResult> ValidateAsync(NameValueCollection parameters, ClaimsPrincipal subject) => Task.FromResult(new EndSessionValidationResult());
        /// <summary>
        /// Ids are new GUIDs in "N" format: 32 hex digits, no hyphens.
        /// </summary>
        public Task<string> WriteAsync(Message<LogoutMessage> message) { var id = Guid.NewGuid().ToString("N"); logoutMessages[id] = message; return Task.FromResult(id); }
        /// <summary>
        /// An unknown id gives null.
        /// </summary>
        public Task<Message<LogoutMessage>> ReadAsync(string value) => Task.FromResult(logoutMessages.GetValueOrDefault(value));

        public Task StoreAsync(PersistedGrant grant) { grants[grant.Key] = grant; return Task.CompletedTask; }
        public Task<PersistedGrant> GetAsync(string key) => Task.FromResult(grants.GetValueOrDefault(key));
        public Task RemoveAsync(string key) { grants.Remove(key); return Task.CompletedTask; }

        /// <summary>
        /// Only the service provider's entity id is known, as a saml2p client. Every other id gives
        /// null.
        /// </summary>
        public Task<Client> FindClientByIdAsync(string clientId) => Task.FromResult(clientId == SpEntityId
            ? new Client { ClientId = SpEntityId, ProtocolType = "saml2p" }
            : null);
    }
}

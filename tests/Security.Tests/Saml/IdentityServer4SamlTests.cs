extern alias is4;

using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml.Linq;
using Cydetra.AspNetCore.Authentication.Saml2p.Factories;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Generators;
using is4::IdentityServer4.Configuration;
using is4::IdentityServer4.Hosting;
using is4::IdentityServer4.Models;
using is4::IdentityServer4.Services;
using is4::IdentityServer4.Stores;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Xunit;
using EncryptionMethod = System.Security.Cryptography.Xml.EncryptionMethod;
using SamlService = IdentityServer4.Saml.Models.Service;
using SamlServiceProvider = IdentityServer4.Saml.Models.ServiceProvider;

namespace Security.Tests.Saml;

/// <summary>
/// The IdentityServer4 SAML plug-in (IdentityServer4.Saml) as AddSamlPlugin registers it, with stand-ins for the host's
/// user session, stores, profile and keys.
/// </summary>
public class IdentityServer4SamlTests
{
    /// <summary>
    /// This value is both the service provider's entity id and the only client id Host resolves.
    /// The SSO flow needs the two to match.
    /// </summary>
    private const string SpEntityId = "https://sp.localhost/saml";

    [Fact]
    public async Task The_sso_endpoint_answers_a_signed_AuthnRequest_with_an_assertion_for_the_signed_in_user()
    {
        var spCertificate = CreateCertificate("CN=sp.localhost");
        // The request is built and signed by the SP-side library with spCertificate. The same
        // certificate is registered as the provider's signing certificate, so the check required
        // by WantAuthenticationRequestsSigned can pass.
        var query = await CreateSignedAuthnRequest(spCertificate);

        var services = new ServiceCollection().AddLogging();
        // The sub claim becomes the NameID, and the email claim is the one carried through
        // ClaimsMapping.
        var host = new Host(new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("sub", "alice"), new Claim("email", "alice@localhost") }, "pwd")), CreateCertificate("CN=idp.localhost"));
        host.Register(services);
        new Builder(services).AddSamlPlugin(o => o.WantAuthenticationRequestsSigned = true).AddInMemoryServiceProviders(new[]
        {
            new SamlServiceProvider
            {
                EntityId = SpEntityId,
                SigningCertificates = { spCertificate },
                ClaimsMapping = new Dictionary<string, string> { ["email"] = "urn:oid:0.9.2342.19200300.100.1.3" },
                AssertionConsumerServices = { new SamlService { Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST", Location = "https://sp.localhost/saml/acs", IsDefault = true } }
            }
        });
        using var provider = services.BuildServiceProvider();
        // The endpoint type is found by name among the plug-in's registrations. If it is renamed
        // or registered twice, Single throws here.
        var endpointType = services.Single(x => x.ServiceType.Name == "Saml2SingleSignOnEndpoint").ServiceType;

        // The endpoint is driven directly, without a server pipeline. Scheme, host and path make
        // up the request URL it sees.
        var context = new DefaultHttpContext { RequestServices = provider };
        context.Request.Method = "GET";
        context.Request.Scheme = "https";
        context.Request.Host = new HostString("idp.localhost");
        context.Request.Path = "/saml/sso";
        context.Request.QueryString = new QueryString("?" + query);
        // A DefaultHttpContext response body discards writes, so a MemoryStream is put in to read
        // the HTML back.
        context.Response.Body = new MemoryStream();
        var endpoint = (IEndpointHandler)provider.GetRequiredService(endpointType);
        // ProcessAsync only builds the result; ExecuteAsync writes it to the response.
        await (await endpoint.ProcessAsync(context)).ExecuteAsync(context);

        context.Response.Body.Position = 0;
        var html = await new StreamReader(context.Response.Body).ReadToEndAsync();
        Assert.Contains("https://sp.localhost/saml/acs", html);
        // The POST binding form carries the base64 response in a single-quoted SAMLResponse value,
        // and this split depends on that exact markup.
        var samlResponse = html.Split("name='SAMLResponse' value='")[1].Split('\'')[0];
        var response = XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(samlResponse)));
        XNamespace saml = "urn:oasis:names:tc:SAML:2.0:assertion", samlp = "urn:oasis:names:tc:SAML:2.0:protocol";
        Assert.Equal("urn:oasis:names:tc:SAML:2.0:status:Success", (string)response.Element(samlp + "Status").Element(samlp + "StatusCode").Attribute("Value"));
        Assert.Equal("alice", response.Descendants(saml + "NameID").Single().Value);
        Assert.Equal("alice@localhost", response.Descendants(saml + "Attribute").Single(x => (string)x.Attribute("Name") == "urn:oid:0.9.2342.19200300.100.1.3").Value);
        // The endpoint records the service provider in the user session through AddClientIdAsync.
        Assert.Contains(host.Sessions, x => x == SpEntityId);
    }

    [Fact]
    public async Task The_plugin_middleware_refuses_SAML_requests_without_a_valid_licence()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        new Host(new ClaimsPrincipal(), CreateCertificate("CN=idp.localhost")).Register(builder.Services.AddMemoryCache());
        // The licence key cannot validate. No providers are needed, because the request is refused
        // before any lookup.
        new Builder(builder.Services).AddSamlPlugin(o => (o.Licensee, o.LicenseKey) = ("Security", "not-a-licence")).AddInMemoryServiceProviders([]);
        await using var app = builder.Build();
        Microsoft.AspNetCore.Builder.IdentityServerSamlApplicationBuilderExtensions.UseIdentityServerSamlPlugin(app);
        await app.StartAsync();

        // TestServer passes unhandled application exceptions through to the client call, so the
        // licence exception surfaces here.
        await Assert.ThrowsAsync<IdentityServer4.Saml.License.InvalidLicenseException>(() => app.GetTestClient().GetAsync("/saml/metadata"));
    }

    [Fact]
    public async Task An_AES_GCM_encrypted_assertion_is_decrypted()
    {
        var certificate = CreateCertificate("CN=idp.localhost");
        var assertion = Encoding.UTF8.GetBytes("<saml:Assertion xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"_a\" Version=\"2.0\" />");
        // Sizes for aes256-gcm: a 32-byte key, a 12-byte nonce and a 16-byte tag.
        var key = RandomNumberGenerator.GetBytes(32);
        var nonce = RandomNumberGenerator.GetBytes(12);
        var cipherText = new byte[assertion.Length];
        var tag = new byte[16];
        using (var aes = new AesGcm(key, 16))
        {
            aes.Encrypt(nonce, assertion, cipherText, tag);
        }
        var encryptedData = new EncryptedData
        {
            Type = EncryptedXml.XmlEncElementUrl,
            EncryptionMethod = new EncryptionMethod("http://www.w3.org/2009/xmlenc11#aes256-gcm"),
            CipherData = new CipherData(nonce.Concat(cipherText).Concat(tag).ToArray())
        };
        // The content key is wrapped with the certificate's public key using OAEP (the true
        // argument). Only the same certificate's private key unwraps it.
        encryptedData.KeyInfo.AddClause(new KeyInfoEncryptedKey(new EncryptedKey
        {
            EncryptionMethod = new EncryptionMethod("http://www.w3.org/2009/xmlenc11#rsa-oaep"),
            CipherData = new CipherData(EncryptedXml.EncryptKey(key, certificate.GetRSAPublicKey(), true))
        }));
        var document = new System.Xml.XmlDocument();
        // DecryptAssertion is given the EncryptedAssertion element that wraps the EncryptedData.
        document.LoadXml($"<saml:EncryptedAssertion xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\">{encryptedData.GetXml().OuterXml}</saml:EncryptedAssertion>");

        var decrypted = await new IdentityServer4.Saml.Services.Interfaces.SamlDecryptionService().DecryptAssertion(document.DocumentElement, certificate);

        Assert.Equal("_a", decrypted.GetAttribute("ID"));
    }

    private static async Task<string> CreateSignedAuthnRequest(X509Certificate2 certificate)
    {
        var spContext = new DefaultHttpContext();
        spContext.Request.Scheme = "https";
        spContext.Request.Host = new HostString("sp.localhost");
        var services = new ServiceCollection().AddLogging().AddSamlSpCoreRegistrations()
            .AddSingleton<IHttpContextAccessor>(new HttpContextAccessor { HttpContext = spContext });
        using var provider = services.BuildServiceProvider();
        var generator = provider.GetRequiredService<ISamlFactory<ISamlSingleSignOnRequestGenerator>>()
            .Create(new SamlSpOptions { EntityId = SpEntityId, AcsPath = "/saml/acs", SigningCertificate = certificate, AuthenticationRequestsSigned = true });
        var message = await generator.CreateRedirectBindingRequest(new EntityId(SpEntityId), new Uri("https://idp.localhost/saml/sso"));
        return message.QueryString;
    }

    private static X509Certificate2 CreateCertificate(string subject)
    {
        using var rsa = RSA.Create(2048);
        var certificate = new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        // Round-tripping through a PFX export loads the private key together with the certificate,
        // as it would be from a file.
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }

    private class Builder(IServiceCollection services) : is4::Microsoft.Extensions.DependencyInjection.IIdentityServerBuilder
    {
        public IServiceCollection Services { get; } = services;
    }

    /// <summary>The identity server host as the plug-in sees it: one signed-in user, one SAML client.</summary>
    private class Host(ClaimsPrincipal user, X509Certificate2 signingCertificate) : IUserSession, IClientStore, IResourceStore, IProfileService, IKeyMaterialService, IPersistedGrantStore
    {
        /// <summary>
        /// Grants are keyed by grant key, and storing the same key again replaces the earlier
        /// grant.
        /// </summary>
        private readonly Dictionary<string, PersistedGrant> grants = new();

        /// <summary>
        /// Client ids the plug-in adds to the session, in order and with duplicates kept.
        /// </summary>
        public List<string> Sessions { get; } = new();

        public void Register(IServiceCollection services) => services
            .AddSingleton<IUserSession>(this).AddSingleton<IClientStore>(this).AddSingleton<IResourceStore>(this)
            .AddSingleton<IProfileService>(this).AddSingleton<IKeyMaterialService>(this).AddSingleton<IPersistedGrantStore>(this)
            .AddSingleton(new IdentityServerOptions()).AddHttpContextAccessor()
            .AddSingleton<Microsoft.AspNetCore.Authentication.ISystemClock, Microsoft.AspNetCore.Authentication.SystemClock>();

        public Task<ClaimsPrincipal> GetUserAsync() => Task.FromResult(user);
        public Task AddClientIdAsync(string clientId) { Sessions.Add(clientId); return Task.CompletedTask; }
        public Task<IEnumerable<string>> GetClientListAsync() => Task.FromResult<IEnumerable<string>>(Sessions);

        /// <summary>
        /// Only the SP entity id resolves to a client; any other id gives null.
        /// </summary>
        public Task<Client> FindClientByIdAsync(string clientId) => Task.FromResult(clientId == SpEntityId
            ? new Client { ClientId = SpEntityId, ProtocolType = "saml2p", AllowedScopes = { "openid", "email" } }
            : null);

        /// <summary>
        /// The email identity resource is returned whatever scopes are asked for.
        /// </summary>
        public Task<IEnumerable<IdentityResource>> FindEnabledIdentityResourcesByScopeAsync(IEnumerable<string> scopeNames) =>
            Task.FromResult<IEnumerable<IdentityResource>>(new[] { new IdentityResource { Name = "email", UserClaims = { "email" } } });

        public Task GetProfileDataAsync(ProfileDataRequestContext context)
        {
            // Only subject claims of a requested type are issued. With the email resource that
            // means the email claim.
            context.IssuedClaims.AddRange(context.Subject.Claims.Where(x => context.RequestedClaimTypes.Contains(x.Type)));
            return Task.CompletedTask;
        }

        /// <summary>
        /// The context's own IsActive value is left as it is.
        /// </summary>
        public Task IsActiveAsync(IsActiveContext context) => Task.CompletedTask;

        /// <summary>
        /// allowedAlgorithms is ignored, and signing is always RS256 with the IdP certificate.
        /// </summary>
        public Task<SigningCredentials> GetSigningCredentialsAsync(IEnumerable<string> allowedAlgorithms = null) =>
            Task.FromResult(new SigningCredentials(new X509SecurityKey(signingCertificate), SecurityAlgorithms.RsaSha256));

        public Task StoreAsync(PersistedGrant grant) { grants[grant.Key] = grant; return Task.CompletedTask; }
        public Task<PersistedGrant> GetAsync(string key) => Task.FromResult(grants.GetValueOrDefault(key));
        public Task RemoveAsync(string key) { grants.Remove(key); return Task.CompletedTask; }
        public Task<IEnumerable<SecurityKeyInfo>> GetValidationKeysAsync() => Task.FromResult(Enumerable.Empty<SecurityKeyInfo>());
    }
}

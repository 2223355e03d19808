using System.Collections.Specialized;
using Cydetra.Saml;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.DuendeIdentityServer.Services;
using Cydetra.Saml.DuendeIdentityServer.Stores;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Stores;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Security.Tests.Saml;

/// <summary>
/// The Duende SAML plug-in (022): a SAML request kept in the host's grant store while the user
/// signs in is found again from the login page's return URL.
/// </summary>
public class DuendeSamlTests
{
    private const string SpEntityId = "https://sp.localhost/saml";

    [Fact]
    public async Task The_login_return_url_leads_back_to_the_stored_request_its_client_and_acs()
    {
        var options = new SamlIdpOptions();
        var host = new Host();
        var grants = new SamlPersistedGrantService(new SamlPersistedGrantStore(host), new SamlClientStore(host),
            new InMemoryServiceProviderStore(new[] { new Cydetra.Saml.Models.ServiceProvider { EntityId = SpEntityId } }),
            new SamlDateTimeService(), options);
        var key = await grants.StoreRequest(new ValidatedSamlMessage
        {
            Message = new SamlRequest(),
            EntityId = SpEntityId,
            BindingType = SamlBindings.HttpRedirect,
            Raw = new NameValueCollection { ["SAMLRequest"] = "request" },
            ResponseDestination = new Service(SamlBindings.HttpPost, "https://sp.localhost/saml/acs")
        });
        var parser = new SamlIdentityServerReturnUrlParser(grants, new SamlNameValueCollectionConverter(), options, NullLogger<ISamlReturnUrlParser>.Instance);

        var request = await parser.ParseAsync("/saml/sso/login?requestId=" + Uri.EscapeDataString(key));

        Assert.Equal(SpEntityId, request.Client.ClientId);
        Assert.Equal("https://sp.localhost/saml/acs", request.RedirectUri);
        Assert.Null(await parser.ParseAsync("https://other.localhost/saml/sso/login?requestId=" + Uri.EscapeDataString(key)));
        Assert.Null(await parser.ParseAsync("/saml/sso/login?requestId=unknown"));
    }

    private class Host : IPersistedGrantStore, IClientStore
    {
        private readonly Dictionary<string, PersistedGrant> grants = new();

        public Task StoreAsync(PersistedGrant grant) { grants[grant.Key] = grant; return Task.CompletedTask; }
        public Task<PersistedGrant> GetAsync(string key) => Task.FromResult(grants.GetValueOrDefault(key));
        public Task RemoveAsync(string key) { grants.Remove(key); return Task.CompletedTask; }

        public Task<Client> FindClientByIdAsync(string clientId) => Task.FromResult(clientId == SpEntityId
            ? new Client { ClientId = SpEntityId, ProtocolType = "saml2p" }
            : null);
    }
}

using System.Collections.Specialized;
using System.Text.Json;
using Microsoft.AspNetCore.Authentication;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Services;

/// <summary>
/// Stores requests and logout state as grants of the host's grant store, under random keys.
/// </summary>
public class SamlPersistedGrantService : ISamlPersistedGrantService
{
    /// <summary>
    /// Type is checked on read, so a key of one kind cannot fetch a grant of the other.
    /// </summary>
    public const string RequestGrantType = "SAMLRequest";
    public const string SloGrantType = "SAMLSlo";
    private const string SloDataParameter = "SloData";

    private readonly ISamlPersistedGrantStore store;
    private readonly ISamlClientStore clientStore;
    private readonly IServiceProviderStore serviceProviderStore;
    private readonly IDateTimeService dateTimeService;
    private readonly SamlIdpOptions options;

    public SamlPersistedGrantService(ISamlPersistedGrantStore store, ISamlClientStore clientStore, IServiceProviderStore serviceProviderStore,
        IDateTimeService dateTimeService, SamlIdpOptions options)
    {
        this.store = store ?? throw new ArgumentNullException(nameof(store));
        this.clientStore = clientStore ?? throw new ArgumentNullException(nameof(clientStore));
        this.serviceProviderStore = serviceProviderStore ?? throw new ArgumentNullException(nameof(serviceProviderStore));
        this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
    }

    public Task<string> StoreRequest(ValidatedSamlMessage request)
    {
        ArgumentNullException.ThrowIfNull(request);
        return Store(new SamlPersistedGrant(request), RequestGrantType);
    }

    public async Task<ValidatedSamlMessage> GetRequest(string key)
    {
        var grant = await Get(key, RequestGrantType);
        if (grant == null)
        {
            return null;
        }

        var raw = new NameValueCollection();
        // Copied one value per key, so each name carries a single value.
        foreach (var item in grant.Parameters ?? new Dictionary<string, string>())
        {
            raw.Add(item.Key, item.Value);
        }

        // The request is parsed again from its stored parameters; client and service provider are
        // looked up again, so a change to either since the request came is seen.
        var samlRequest = raw[SamlConstants.SamlMessageParameters.SamlRequest];
        return new ValidatedSamlMessage
        {
            Message = new SamlRequest { Id = grant.RequestId == null ? null : new Saml2Id(grant.RequestId) },
            RelayState = grant.RelayState,
            BindingType = grant.BindingType,
            Raw = raw,
            RawSamlMessage = samlRequest,
            RawUrl = grant.RawUrl,
            EntityId = grant.EntityId,
            ResponseDestination = grant.ResponseDestination,
            Client = grant.EntityId == null ? null : await clientStore.FindClientById(grant.EntityId),
            ServiceProvider = grant.EntityId == null ? null : await serviceProviderStore.FindServiceProviderByEntityId(grant.EntityId)
        };
    }

    public Task RemoveRequest(string key) => store.Remove(key);

    public Task StoreSloData(string key, SamlIterativeSloData data)
    {
        ArgumentNullException.ThrowIfNull(data);
        // Stored under the caller's key, the LogoutRequest id, not a random one; all the data goes
        // as JSON in one parameter.
        return Store(new SamlPersistedGrant
        {
            Key = key,
            EntityId = data.RequestingServiceProviderId,
            Parameters = new Dictionary<string, string> { [SloDataParameter] = JsonSerializer.Serialize(data) }
        }, SloGrantType);
    }

    public async Task<SamlIterativeSloData> GetSloData(string key)
    {
        var grant = await Get(key, SloGrantType);
        // A missing grant, wrong type, expiry or absent SloData parameter all give null.
        return grant?.Parameters?.TryGetValue(SloDataParameter, out var data) == true
            ? JsonSerializer.Deserialize<SamlIterativeSloData>(data)
            : null;
    }

    private async Task<string> Store(SamlPersistedGrant grant, string type)
    {
        // Creation and expiry share one instant; e.g. a 5-minute RequestLifetime stored at 10:00
        // expires at 10:05.
        var now = dateTimeService.GetCurrentUtcDateTime().UtcDateTime;
        // A caller's key is kept; otherwise 25 random bytes give a 34-character Base64Url key.
        grant.Key ??= Base64UrlTextEncoder.Encode(SamlCryptoRandom.CreateRandomBytes(25));
        grant.Type = type;
        grant.CreationTime = now;
        grant.Expiration = now.Add(options.RequestLifetime);
        await store.Store(grant);
        return grant.Key;
    }

    private async Task<SamlPersistedGrant> Get(string key, string type)
    {
        // Blank keys return null without a store call.
        if (string.IsNullOrWhiteSpace(key))
        {
            return null;
        }

        var grant = await store.Get(key);
        // Expiry is enforced on every read, whatever the store does with old grants; a grant
        // expiring exactly now still counts.
        if (grant == null || grant.Type != type || grant.Expiration < dateTimeService.GetCurrentUtcDateTime().UtcDateTime)
        {
            return null;
        }

        return grant;
    }
}

using Microsoft.Extensions.Logging;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Models;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.Services;

/// <summary>
/// A logout in progress: the service providers still to sign out of, one after the other.
/// </summary>
public class SamlIterativeSloData
{
    public string LogoutId { get; set; }

    public string RequestingServiceProviderId { get; set; }

    public string SubjectId { get; set; }

    public IEnumerable<string> ServiceProviderIds { get; set; } = new List<string>();

    /// <summary>Key of the stored LogoutRequest that is answered once all are signed out; null for an identity-provider-initiated logout.</summary>
    public string RequestKey { get; set; }
}

/// <summary>
/// Signs the user out of the session's service providers one at a time (each LogoutResponse brings
/// the browser back for the next).
/// </summary>
public interface ISamlIterativeSloService
{
    /// <summary>The logout that the host stored under this id; null when it is unknown.</summary>
    Task<SamlIterativeSloData> Start(string logoutId);

    /// <summary>The logout that the LogoutRequest with this id belongs to; null when it is unknown.</summary>
    Task<SamlIterativeSloData> Resume(string requestId);

    /// <summary>Keeps only the service providers that speak SAML.</summary>
    Task RemoveNonSamlServiceProviders(SamlIterativeSloData request);

    /// <summary>The LogoutRequest for the next service provider, or null when none is left.</summary>
    Task<GeneratedMessage> NextRequest(SamlIterativeSloData data);
}

/// <summary>
/// The host-agnostic iterative single logout.
/// </summary>
public abstract class SamlBaseIterativeSloService : ISamlIterativeSloService
{
    private readonly ISamlPathConfiguration pathConfiguration;
    private readonly ISamlEndpointService endpointService;
    private readonly ISamlSloRequestGenerator requestGenerator;
    private readonly ISamlPersistedGrantService persistedGrantService;
    private readonly ISamlIdentityServerLogoutMessageStore logoutMessageStore;
    private readonly IServiceProviderStore serviceProviderStore;
    private readonly ILogger<ISamlIterativeSloService> logger;

    protected SamlBaseIterativeSloService(ISamlPathConfiguration pathConfiguration, ISamlEndpointService endpointService,
        ISamlSloRequestGenerator requestGenerator, ISamlPersistedGrantService persistedGrantService,
        ISamlIdentityServerLogoutMessageStore logoutMessageStore, IServiceProviderStore serviceProviderStore, ILogger<ISamlIterativeSloService> logger)
    {
        this.pathConfiguration = pathConfiguration ?? throw new ArgumentNullException(nameof(pathConfiguration));
        this.endpointService = endpointService ?? throw new ArgumentNullException(nameof(endpointService));
        this.requestGenerator = requestGenerator ?? throw new ArgumentNullException(nameof(requestGenerator));
        this.persistedGrantService = persistedGrantService ?? throw new ArgumentNullException(nameof(persistedGrantService));
        this.logoutMessageStore = logoutMessageStore ?? throw new ArgumentNullException(nameof(logoutMessageStore));
        this.serviceProviderStore = serviceProviderStore ?? throw new ArgumentNullException(nameof(serviceProviderStore));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public virtual async Task<SamlIterativeSloData> Start(string logoutId)
    {
        var message = await logoutMessageStore.Get(logoutId);
        if (message == null)
        {
            logger.LogDebug("No logout message found for logout id {logoutId}", logoutId);
            return null;
        }

        // The service provider that started the logout already knows of it.
        var data = new SamlIterativeSloData
        {
            LogoutId = logoutId,
            RequestingServiceProviderId = message.RequestingServiceProviderId,
            SubjectId = message.SubjectId,
            ServiceProviderIds = (message.ServiceProviderIds ?? Enumerable.Empty<string>())
                .Where(x => x != message.RequestingServiceProviderId).Distinct().ToList()
        };

        await RemoveNonSamlServiceProviders(data);
        return data;
    }

    public virtual Task<SamlIterativeSloData> Resume(string requestId) => persistedGrantService.GetSloData(requestId);

    public virtual async Task RemoveNonSamlServiceProviders(SamlIterativeSloData request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var entityIds = (await serviceProviderStore.GetAllEntityIds()).ToHashSet();
        request.ServiceProviderIds = request.ServiceProviderIds.Where(entityIds.Contains).ToList();
    }

    public virtual async Task<GeneratedMessage> NextRequest(SamlIterativeSloData data)
    {
        ArgumentNullException.ThrowIfNull(data);
        var remaining = data.ServiceProviderIds.ToList();
        while (remaining.Count > 0)
        {
            var entityId = remaining[0];
            remaining.RemoveAt(0);
            data.ServiceProviderIds = remaining.ToList();

            var serviceProvider = await serviceProviderStore.FindServiceProviderByEntityId(entityId);
            Service endpoint;
            try
            {
                endpoint = serviceProvider == null ? null : endpointService.GetSloEndpoint(serviceProvider.SingleLogoutServices);
            }
            catch (ArgumentException)
            {
                endpoint = null;
            }

            if (endpoint == null)
            {
                logger.LogDebug("Service provider {entityId} has no single logout endpoint", entityId);
                continue;
            }

            var issuer = new EntityId(pathConfiguration.IssuerUri);
            GeneratedMessage message = endpoint.Binding switch
            {
                SamlBindings.HttpRedirect => await requestGenerator.CreateRedirectBindingRequest(issuer, new Uri(endpoint.Location), data.SubjectId),
                SamlBindings.HttpPost => await requestGenerator.CreatePostBindingRequest(issuer, new Uri(endpoint.Location), data.SubjectId),
                _ => null
            };

            if (message == null)
            {
                logger.LogWarning("Cannot send a logout request to {entityId} over binding {binding}", entityId, endpoint.Binding);
                continue;
            }

            // The service provider's LogoutResponse names this request in InResponseTo.
            await persistedGrantService.StoreSloData(message.Message.Id.Value, data);
            return message;
        }

        return null;
    }
}

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.Hosting;

/// <summary>
/// Back-channel single logout: sends a LogoutRequest over SOAP to each service provider of the
/// logout that has a SOAP single logout endpoint.
/// </summary>
public class SamlBackChannelLogoutHandler
{
    private readonly IServiceScopeFactory scopeFactory;
    private readonly ILogger<SamlBackChannelLogoutHandler> logger;

    public SamlBackChannelLogoutHandler(IServiceScopeFactory scopeFactory, ILogger<SamlBackChannelLogoutHandler> logger)
    {
        this.scopeFactory = scopeFactory ?? throw new ArgumentNullException(nameof(scopeFactory));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>Signs the subject out of every service provider of the request but the one that asked; gives the ids answered.</summary>
    public async Task<IList<string>> Handle(ISamlLogoutRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        // The handler is a singleton; the stores and generators it needs are scoped.
        using var scope = scopeFactory.CreateScope();
        var services = scope.ServiceProvider;
        var serviceProviderStore = services.GetRequiredService<IServiceProviderStore>();
        var generator = services.GetRequiredService<ISamlSloRequestGenerator>();
        var soapService = services.GetRequiredService<ISoapRequestService>();
        var issuer = new EntityId(services.GetRequiredService<ISamlPathConfiguration>().IssuerUri);
        var httpClient = services.GetRequiredService<IHttpClientFactory>().CreateClient(CoreIdentityServerBuilderExtensions.SoapHttpClientName);

        var answered = new List<string>();
        foreach (var entityId in (request.ServiceProviderIds ?? Enumerable.Empty<string>()).Where(x => x != request.RequestingServiceProviderId).Distinct())
        {
            var serviceProvider = await serviceProviderStore.FindServiceProviderByEntityId(entityId);
            var endpoint = serviceProvider?.SingleLogoutServices.FirstOrDefault(x => x.Binding == SamlBindings.Soap);
            if (endpoint == null)
            {
                continue;
            }

            var message = await generator.CreateSoapBindingRequest(issuer, new Uri(endpoint.Location), request.SubjectId);
            if (await soapService.SendRequest(message, httpClient) != null)
            {
                answered.Add(entityId);
            }
            else
            {
                logger.LogWarning("Back-channel logout to {entityId} got no answer", entityId);
            }
        }

        return answered;
    }
}

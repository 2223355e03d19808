using Microsoft.Extensions.DependencyInjection.Extensions;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.AspNetCore.Authentication.Saml2p.Cookies;
using Cydetra.AspNetCore.Authentication.Saml2p.Factories;
using Cydetra.Saml;
using Cydetra.Saml.Caching;
using Cydetra.Saml.Generators;
using Cydetra.Saml.MessageSerialization;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Parsers;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;
using Cydetra.Saml.Validation.Validators;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Registrations of the SAML library that do not depend on the identity server hosting it.
/// TryAdd keeps any implementation registered before.
/// </summary>
public static class CoreIdentityServerBuilderExtensions
{
    /// <summary>
    /// The name of the HttpClient that SOAP back-channel requests use.
    /// </summary>
    public const string SoapHttpClientName = "SamlSoap";

    /// <summary>
    /// Everything the service provider handler (Saml2pAuthenticationHandler) needs.
    /// </summary>
    public static IServiceCollection AddSamlSpCoreRegistrations(this IServiceCollection services)
    {
        // AddMemoryCache, AddDistributedMemoryCache and AddDataProtection only add services
        // missing so far. A shared IDistributedCache registered before this call therefore
        // replaces the in-process one that DistributedReplayCache reads.
        services.AddMemoryCache();
        services.AddDistributedMemoryCache();
        services.AddDataProtection();
        services.AddHttpContextAccessor();

        // Factories are scoped, so each request gets its own generators and validators.
        services.TryAddScoped<ISamlFactory<IServiceProviderMetadataGenerator>, ServiceProviderMetadataGeneratorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlSingleSignOnRequestGenerator>, SamlSingleSignOnRequestGeneratorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlSingleLogoutRequestGenerator>, SamlSingleLogoutRequestGeneratorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlSingleLogoutResponseGenerator>, SamlSingleLogoutResponseGeneratorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlArtifactResolutionRequestGenerator>, SamlArtifactResolutionRequestGeneratorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlArtifactResponseGenerator>, SamlArtifactResponseGeneratorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlSingleSignOnResponseValidator>, SamlSingleSignOnResponseValidatorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlSingleLogoutSpResponseValidator>, SamlSingleLogoutResponseValidatorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlSingleLogoutSpRequestValidator>, SamlSingleLogoutRequestValidatorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlArtifactResolveValidator>, SamlArtifactResolveValidatorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlArtifactResolveSpRequestValidator>, SamlArtifactResolveRequestValidatorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlMessageDestinationValidator>, SamlMessageDestinationValidatorFactory>();

        services.TryAddScoped<ISamlBindingService, SamlBindingService>();
        services.TryAddScoped<ISamlSigningService, SamlSigningService>();
        services.TryAddScoped<ISamlSignatureValidationService, SamlSignatureValidationService>();
        services.TryAddScoped<ISamlDecryptionService, SamlDecryptionService>();
        services.TryAddScoped<IDateTimeService, SamlDateTimeService>();
        services.TryAddScoped<ISamlTimeComparer, SamlTimeComparer>();
        services.TryAddScoped<ISamlArtifactService, SamlArtifactService>();
        services.TryAddScoped<ISamlNameIdService, SamlNameIdService>();
        services.TryAddScoped<ISamlEndpointService, SamlEndpointService>();
        services.TryAddScoped<ISoapRequestService, SoapRequestService>();
        services.TryAddScoped<IReplayDetectionService, ReplayDetectionService>();
        services.TryAddScoped<IReplayCache, DistributedReplayCache>();
        services.TryAddScoped<ISamlCorrelationStore, CookieCorrelationStore>();
        services.TryAddScoped<ICustomSamlValidationOverride, DefaultCustomSamlValidationOverride>();
        // The singletons below outlive every scope, so they must not take the scoped services
        // above as constructor dependencies. The default container's scope validation rejects
        // that.
        services.TryAddSingleton<ISamlRelayStateValidator, SamlRelayStateValidator>();
        services.TryAddSingleton<ISamlNameValueCollectionConverter, SamlNameValueCollectionConverter>();
        services.TryAddSingleton<ISamlMetadataSerializer, SamlMetadataSerializer>();
        services.TryAddSingleton<ISamlInResponseToReader, SamlInResponseToReader>();
        services.TryAddSingleton<ISamlMessageXmlSerializer, SamlMessageXmlSerializer>();
        services.TryAddSingleton<ISamlMetadataParser, SamlMetadataParser>();
        services.TryAddSingleton<ISamlMetadataSignatureValidator, SamlMetadataSignatureValidator>();
        // This is a TryAdd, so a store registered earlier, for example through
        // AddCustomArtifactStore, is kept.
        services.AddInMemoryArtifactStore();

        return services;
    }

    public static IServiceCollection AddInMemoryArtifactStore(this IServiceCollection services)
    {
        services.TryAddSingleton<ISamlArtifactStore, SamlInMemoryArtifactStore>();
        return services;
    }

    public static IServiceCollection AddCustomArtifactStore<T>(this IServiceCollection services)
        where T : class, ISamlArtifactStore
    {
        // This is a plain Add, not a TryAdd, so it works in either order. Called first, the core
        // TryAdd keeps it; called after, it is the last registration and wins.
        // IEnumerable<ISamlArtifactStore> then yields both stores.
        services.AddScoped<ISamlArtifactStore, T>();
        return services;
    }

    public static IServiceCollection AddServiceProviderStore<T>(this IServiceCollection services)
        where T : class, IServiceProviderStore
    {
        // This is transient, so a new store is built on every resolve. With
        // AddInMemoryServiceProviders also called, the later registration wins.
        services.AddTransient<IServiceProviderStore, T>();
        return services;
    }

    public static IServiceCollection AddInMemoryServiceProviders(this IServiceCollection services, IEnumerable<Cydetra.Saml.Models.ServiceProvider> serviceProviders)
    {
        // One store instance is built here, at registration, and shared by every request.
        services.AddSingleton<IServiceProviderStore>(new InMemoryServiceProviderStore(serviceProviders));
        return services;
    }

    public static IServiceCollection AddSamlSoapHttpClient(this IServiceCollection services, Action<HttpClient> configureClient)
    {
        // Calling this again for the same name adds another configure action; both actions run on
        // each created client.
        services.AddHttpClient(SoapHttpClientName, configureClient);
        return services;
    }
}

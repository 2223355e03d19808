using Duende.IdentityServer.Configuration;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Duende.IdentityServer.Stores;
using Microsoft.AspNetCore.Http.Json;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.DuendeIdentityServer.Configuration;
using Cydetra.Saml.DuendeIdentityServer.DynamicProviders;
using Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers;
using Cydetra.Saml.DuendeIdentityServer.Endpoints;
using Cydetra.Saml.DuendeIdentityServer.Services;
using Cydetra.Saml.DuendeIdentityServer.Stores;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Hosting;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Helper functions to IServiceCollection for registering SAML Identity Provider specific services
/// </summary>
public static class IIdentityServerBuilderExtensions
{
    /// <summary>
    /// Adds a service provider store.
    /// </summary>
    /// <typeparam name="T">The service provider store type</typeparam>
    /// <param name="builder">The builder.</param>
    public static IIdentityServerBuilder AddServiceProviderStore<T>(this IIdentityServerBuilder builder)
    where T : class, IServiceProviderStore
    {
        CoreIdentityServerBuilderExtensions.AddServiceProviderStore<T>(builder.Services);
        return builder;
    }

    /// <summary>
    /// Adds a in memory service provider store from given list of service providers
    /// </summary>
    public static IIdentityServerBuilder AddInMemoryServiceProviders(this IIdentityServerBuilder builder, IEnumerable<Cydetra.Saml.Models.ServiceProvider> serviceProviders)
    {
        CoreIdentityServerBuilderExtensions.AddInMemoryServiceProviders(builder.Services, serviceProviders);
        return builder;
    }

    /// <summary>
    /// Adds the SAML SOAP HTTP client service
    /// </summary>
    /// <param name="builder">The builder</param>
    /// <param name="configureClient">Delegate that configures the specified <see cref="HttpClient"/>.</param>
    public static IIdentityServerBuilder AddSamlSoapHttpClient(this IIdentityServerBuilder builder, Action<HttpClient> configureClient)
    {
        CoreIdentityServerBuilderExtensions.AddSamlSoapHttpClient(builder.Services, configureClient);
        return builder;
    }

    /// <summary>
    /// Adds dynamic provider capabilities for SAML2p
    /// </summary>
    public static IIdentityServerBuilder AddSamlDynamicProvider(this IIdentityServerBuilder builder, Action<Saml2pAuthenticationOptions>? optionsAugmenter = null)
    {
        // The augmenter is registered only when one is supplied, so calling this without an
        // argument adds nothing extra here.
        if (optionsAugmenter != null)
        {
            builder.Services.AddSingleton<ISamlPostConfigureOptionsAugmenter>(new SamlPostConfigureOptionsAugmenter(optionsAugmenter));
        }

        builder.Services.AddSamlSpCoreRegistrations();

        builder.Services.Configure<IdentityServerOptions>(options =>
        {
            // Identity providers stored with type "saml2p" are handled by the SAML handler, using
            // options built from SamlDynamicIdentityProvider.
            options.DynamicProviders.AddProviderType<Saml2pAuthenticationHandler, Saml2pAuthenticationOptions, SamlDynamicIdentityProvider>("saml2p");
        });

        // Configure the SAML options from the identity provider model
        builder.Services.AddSingleton<IConfigureOptions<Saml2pAuthenticationOptions>, SamlConfigureOptions>();

        // The AuthenticationHandler constructor has a dependency on IOptionsMonitor for the options.
        // That's in the middle of the startup, so we need to postconfigure the IDP handler options on first time resolution
        builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<IPostConfigureOptions<Saml2pAuthenticationOptions>, Saml2pAuthenticationPostConfigureOptions>());

        // TryAdd keeps any handler registration that is already present.
        builder.Services.TryAddTransient<Saml2pAuthenticationHandler>();
        return builder;
    }

    /// <summary>
    /// Adds a default Artifact store implementation
    /// </summary>
    /// <param name="builder">The builder</param>
    public static IIdentityServerBuilder AddInMemorySamlArtifactStore(this IIdentityServerBuilder builder)
    {
        builder.Services.AddInMemoryArtifactStore();
        return builder;
    }

    /// <summary>
    /// Adds a custom artifact store
    /// </summary>
    /// <typeparam name="T">The artifact store type</typeparam>
    public static IIdentityServerBuilder AddCustomArtifactStore<T>(this IIdentityServerBuilder builder)
    where T : class, ISamlArtifactStore
    {
        builder.Services.AddCustomArtifactStore<T>();
        return builder;
    }

    /// <summary>
    /// Adds JSON converters and supporting services for dynamically configured SAML identity providers.
    /// </summary>
    public static IIdentityServerBuilder AddExtensionGrantValidators(this IIdentityServerBuilder builder)
	{
        // These converters let the options, endpoints, certificates and paths round-trip through
        // System.Text.Json, which cannot handle them by default.
        builder.Services.Configure<JsonOptions>(o =>
        {
            o.SerializerOptions.Converters.Add(new SamlEndpointConverter());
            o.SerializerOptions.Converters.Add(new X509Certificate2Converter());
            o.SerializerOptions.Converters.Add(new PathStringConverter());
            o.SerializerOptions.Converters.Add(new Saml2pAuthenticationOptionsConverter());
        });

        builder.Services.AddServiceProviderStore<DynamicDuendeServiceProviderStore>();

        builder.Services.TryAddSingleton<SamlBackChannelLogoutHandler>();

        builder.Services.TryAddSingleton<SamlJsonSerializer>();

        builder.Services.AddTransient<IdentityServerAuthenticationExpirationAwareDistributedCache>();

        return builder;
	}

    /// <summary>
    /// Adds an identity server SAML endpoint router
    /// </summary>
    public static IIdentityServerBuilder AddSamlEndpointRouter(this IIdentityServerBuilder builder)
    {
        // Scoped, so the router and its path map are rebuilt for each request scope.
        builder.Services.AddScoped<ISamlEndpointRouter>(resolver =>
        {
            var registeredSamlEndpoints = resolver.GetServices<SamlEndpointMapping>();
            var samlHostOptions = resolver.GetService<IdentityServerOptions>() as IdentityServerOptions;
            ArgumentNullException.ThrowIfNull(samlHostOptions, nameof(samlHostOptions));
            var samlIdpOptions = resolver.GetRequiredService<SamlIdpOptions>();
            // The login, logout and error URLs must all be set and must all differ from one
            // another, because a duplicate key makes the dictionary initializer throw.
            var endpointPathToNameMap = new Dictionary<string, SamlEndpointName>
            {
                { samlHostOptions.UserInteraction!.ErrorUrl!, SamlEndpointName.IdpError },
                { samlHostOptions.UserInteraction!.LoginUrl!, SamlEndpointName.IdpLogin },
                { samlHostOptions.UserInteraction!.LogoutUrl!, SamlEndpointName.IdpLogout },
                // where the logout notification service sends the front-channel callback too ("slo/callback")
                { $"{samlIdpOptions.SamlEndpoint.EnsureTrailingSlash()}slo", SamlEndpointName.SingleLogout },
            };
            return new SamlEndpointRouter(endpointPathToNameMap, registeredSamlEndpoints, resolver.GetRequiredService<ILogger<SamlEndpointRouter>>());
        });
        builder.AddSamlSingleLogoutEndpoint();
        return builder;
    }

    /// <summary>
    /// Registers the plug-in's single logout endpoint for the router, and the services it is built
    /// from; TryAdd keeps any the host registered before. The host registers SamlIdpOptions.
    /// </summary>
    private static void AddSamlSingleLogoutEndpoint(this IIdentityServerBuilder builder)
    {
        builder.Services.AddTransient<SamlSingleLogoutEndpoint>();
        builder.Services.AddSingleton(new SamlEndpointMapping { Endpoint = SamlEndpointName.SingleLogout, Handler = typeof(SamlSingleLogoutEndpoint) });

        builder.Services.AddSamlSpCoreRegistrations();
        builder.Services.TryAddSingleton<SamlOptions>(services => services.GetRequiredService<SamlIdpOptions>());
        builder.Services.TryAddSingleton(services => services.GetRequiredService<SamlIdpOptions>().CspOptions);
        builder.Services.TryAddSingleton(services => services.GetRequiredService<SamlIdpOptions>().SigningOptions);
        builder.Services.TryAddTransient<ISamlPathConfiguration, SamlPathConfiguration>();
        builder.Services.TryAddTransient<ISamlKeyService, SamlKeyService>();
        builder.Services.TryAddTransient<ISamlSigningCertificateStore, SamlSigningCertificateStore>();
        builder.Services.TryAddTransient<ISamlClientStore, SamlClientStore>();
        builder.Services.TryAddTransient<ISamlPersistedGrantStore, SamlPersistedGrantStore>();
        builder.Services.TryAddTransient<ISamlPersistedGrantService, SamlPersistedGrantService>();
        builder.Services.TryAddTransient<ISamlUserSessionService, SamlUserSessionService>();
        builder.Services.TryAddTransient<ISamlIdentityServerLogoutMessageStore, SamlIdentityServerLogoutMessageStore>();
        builder.Services.TryAddTransient<ISamlSloRequestGenerator, SamlSloRequestGenerator>();
        builder.Services.TryAddTransient<ISamlIterativeSloService, SamlIterativeSloService>();
        builder.Services.TryAddTransient<ISamlSingleLogoutRequestValidator, SamlSingleLogoutRequestValidator>();
        builder.Services.TryAddTransient<ISamlSingleLogoutIdpResponseValidator, SamlSingleLogoutIdpResponseValidator>();
        builder.Services.TryAddTransient<ISamlSingleLogoutResponseGenerator, SamlSingleLogoutResponseGenerator>();
        builder.Services.TryAddTransient<ISamlSignOutUrlGenerationService, SamlSignOutUrlGenerationService>();
        builder.Services.TryAddTransient<ISamlArtifactResolutionService, SamlArtifactResolutionService>();
    }

    /// <summary>
    /// Decorates the idsrv services with SAML specific services
    /// </summary>
    public static IIdentityServerBuilder AddDecoratedSamlUserInteractionService(this IIdentityServerBuilder builder)
	{
        // Registers the user interaction options as a singleton, so they are read from the
        // IdentityServer options only once.
        builder.Services.AddSingleton(services =>
        {
            var samlHostOptions = services.GetService<IdentityServerOptions>() ?? throw new InvalidOperationException("Unable to resolve IdentityServerOptions");
            
            return new SamlHostOptions(samlHostOptions).UserInteraction;
        });

        // Decorate wraps the already registered ILogoutNotificationService, so that service must
        // be registered before this call runs.
        builder.Services.Decorate<ILogoutNotificationService>((inner, sp) =>
        {
            return new DecoratedLogoutNotificationService(inner, sp.GetRequiredService<ILogger<DecoratedLogoutNotificationService>>(), sp.GetRequiredService<IMessageStore<LogoutMessage>>(), sp.GetRequiredService<TimeProvider>(), sp.GetRequiredService<SamlIdpOptions>(), sp.GetRequiredService<ISamlPathConfiguration>());
        });

        return builder;
    }
}

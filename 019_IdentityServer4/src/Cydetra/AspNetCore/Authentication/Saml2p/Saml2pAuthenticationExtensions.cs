using System;
using IdentityServer4.Saml.Caching;
using IdentityServer4.Saml.Generators.Interfaces;
using IdentityServer4.Saml.Parsers;
using IdentityServer4.Saml.Parsers.Interfaces;
using IdentityServer4.Saml.Services;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Saml.Validation.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Cydetra.AspNetCore.Authentication.Saml2p.Cookies;
using Cydetra.AspNetCore.Authentication.Saml2p.Factories;

namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    /// <summary>
    /// Registers the SAML 2.0 service-provider authentication scheme and the services its handler
    /// needs.
    /// </summary>
    public static class Saml2pAuthenticationExtensions
    {
        public static AuthenticationBuilder AddSaml2p(this AuthenticationBuilder builder)
        {
            // Uses the scheme name "Saml2p" and leaves every option at its default.
            return builder.AddSaml2p("Saml2p", _ => { });
        }

        public static AuthenticationBuilder AddSaml2p(this AuthenticationBuilder builder, Action<Saml2pAuthenticationOptions> configureOptions)
        { 
            return builder.AddSaml2p("Saml2p", configureOptions);
        }

        public static AuthenticationBuilder AddSaml2p(this AuthenticationBuilder builder, string authenticationScheme, Action<Saml2pAuthenticationOptions> configureOptions)
        {
            // The display name shown for the scheme defaults to "SAML2P".
            return builder.AddSaml2p(authenticationScheme, "SAML2P", configureOptions);
        }

        public static AuthenticationBuilder AddSaml2p(this AuthenticationBuilder builder, string authenticationScheme, string displayName, Action<Saml2pAuthenticationOptions> configureOptions)
        {
            // The memory cache holds the result of the licence check that the handler runs on
            // every request.
            builder.Services.AddMemoryCache();

            // TryAdd registrations keep any implementation the application has already registered,
            // so each of these can be replaced by registering it earlier.
            builder.Services.TryAddSingleton<IHttpContextAccessor, HttpContextAccessor>();

            // Provide own ISamlFactory implementations 
            builder.Services.TryAddScoped<ISamlFactory<IServiceProviderMetadataGenerator>, ServiceProviderMetadataGeneratorFactory>();
            builder.Services.TryAddScoped<ISamlFactory<ISaml2SingleSignOnRequestGenerator>, Saml2SingleSignOnRequestGeneratorFactory>();
            builder.Services.TryAddScoped<ISamlFactory<ISaml2SingleLogoutRequestGenerator>, Saml2SingleLogoutRequestGeneratorFactory>();
            builder.Services.TryAddScoped<ISamlFactory<ISaml2SingleSignOnResponseValidator>, Saml2SingleSignOnResponseValidatorFactory>();
            builder.Services.TryAddScoped<ISamlFactory<ISaml2SingleLogoutSPResponseValidator>, Saml2SingleLogoutResponseValidatorFactory>();

            // Services for Generation
            builder.Services.TryAddScoped<ISamlBindingService, SamlBindingService>();
            builder.Services.TryAddScoped<ISamlSigningService, SamlSigningService>();
            builder.Services.TryAddScoped<ISamlDecryptionService, IdentityServer4.Saml.Services.Interfaces.SamlDecryptionService>();

            // Services for Validation
            builder.Services.TryAddScoped<ISamlSignatureValidationService, IdentityServer4.Saml.Services.Interfaces.SamlSignatureValidationService>();
            builder.Services.TryAddScoped<IDateTimeService, SystemClockDateTimeService>();
            builder.Services.TryAddScoped<ISamlTimeComparer, SamlTimeComparer>();

            // Cookie Correlation Store
            builder.Services.TryAddScoped<ISamlCorrelationStore, CookieCorrelationStore>();

            // Metadata
            builder.Services.TryAddSingleton<ISamlMetadataParser, SamlMetadataParser>();
            builder.Services.TryAddSingleton<ISamlMetadataSignatureValidator, SamlMetadataSignatureValidator>();

            // TryAddEnumerable adds the post-configure step only once, even when several schemes
            // are added, so options are not post-configured twice.
            builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<IPostConfigureOptions<Saml2pAuthenticationOptions>, Saml2pAuthenticationPostConfigureOptions>());

            builder.Services.TryAddScoped<IReplayDetectionService, ReplayDetectionService>();
            // The replay cache uses IDistributedCache. The in-memory default below only detects
            // replays within a single process, so a farm of servers needs a shared distributed
            // cache registered first.
            builder.Services.TryAddScoped<IReplayCache, DistributedReplayCache>();
            // AddDistributedMemoryCache also uses TryAdd, so an IDistributedCache the application
            // has already registered takes precedence.
            builder.Services.AddDistributedMemoryCache();

            // Registers the scheme as a remote scheme, so requests to its CallbackPath reach
            // HandleRemoteAuthenticateAsync.
            builder.AddRemoteScheme<Saml2pAuthenticationOptions, Saml2pAuthenticationHandler>(authenticationScheme, displayName, configureOptions);

            return builder;
        }
    }
}

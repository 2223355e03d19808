using System;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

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
            // so each of these can be replaced by registering it earlier: the factories, the services
            // for generation and validation, the cookie correlation store, metadata, and the replay
            // cache. The replay cache uses IDistributedCache, whose in-memory default only detects
            // replays within a single process, so a farm of servers needs a shared distributed cache
            // registered first.
            builder.Services.AddSamlSpCoreRegistrations();

            // TryAddEnumerable adds the post-configure step only once, even when several schemes
            // are added, so options are not post-configured twice.
            builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<IPostConfigureOptions<Saml2pAuthenticationOptions>, Saml2pAuthenticationPostConfigureOptions>());

            // Registers the scheme as a remote scheme, so requests to its CallbackPath reach
            // HandleRemoteAuthenticateAsync.
            builder.AddRemoteScheme<Saml2pAuthenticationOptions, Saml2pAuthenticationHandler>(authenticationScheme, displayName, configureOptions);

            return builder;
        }
    }
}

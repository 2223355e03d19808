/*
 * Registers the SAML identity provider plugin with IdentityServer's dependency injection.
 * AddSamlPlugin builds the options, maps the metadata, sso and slo paths under the configured SAML
 * endpoint to endpoint names, registers each handler with a SamlEndpointMapping for the router,
 * and adds the SAML validators, generators and services. It then wraps the last registered
 * IClientConfigurationValidator in SamlClientConfigurationValidator, which is given the previous
 * implementation. Service provider storage is registered separately through
 * AddServiceProviderStore or AddInMemoryServiceProviders, and the startup check requires it.
 */
using IdentityServer4.Hosting;
using IdentityServer4.Models;
using IdentityServer4.Saml;
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Extensions;
using IdentityServer4.Saml.Validation;
using IdentityServer4.Saml.Validation.Interfaces;
using IdentityServer4.Validation;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using IdentityServer4.Services;
using IdentityServer4.Saml.Generators.Interfaces;
using IdentityServer4.Saml.Generators;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Saml.Services;
using IdentityServer4.Saml.Endpoints;
using IdentityServer4.Saml.Stores.Interfaces;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Stores;
using IdentityServer4.Saml.Hosting;
using IdentityServer4.Configuration;
using Microsoft.IdentityModel.Tokens;
using System.Xml.Serialization;
using Cydetra.IdentityModel.Metadata;
using Microsoft.AspNetCore.Http;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class IIdentityServerBuilderExtensions
    {
        /// <summary>
        /// Adds the SAML IdP plugin for idsrv4. Will add default values for appoptions if optionsAction is not specified
        /// </summary>
        public static IIdentityServerBuilder AddSamlPlugin(this IIdentityServerBuilder builder, Action<SamlIdpOptions>? optionsAction = null)
        {
            // Options are built right away, so values read below, such as SamlEndpoint, already
            // include the action's changes.
            var options = new SamlIdpOptions();

            if (optionsAction != null)
            {
                optionsAction(options);
            }

            builder.Services.AddSingleton(options);
            builder.Services.AddSingleton(options.ToSigningOptions());

            // Each key is the SAML endpoint with a trailing slash plus a suffix; for example, with
            // SamlEndpoint "/saml" the keys are "/saml/metadata", "/saml/sso" and "/saml/slo".
            var endpointPathToNameMap = new Dictionary<string, SamlEndpointName>
            {
                { $"{options.SamlEndpoint.EnsureTrailingSlash()}metadata", SamlEndpointName.Metadata },
                { $"{options.SamlEndpoint.EnsureTrailingSlash()}sso", SamlEndpointName.Saml2Sso },
                { $"{options.SamlEndpoint.EnsureTrailingSlash()}slo", SamlEndpointName.Saml2Slo }
            };

            // The router is built by a factory when it is first resolved, so it receives every
            // SamlEndpointMapping singleton registered by then, including ones added later in this
            // method.
            builder.Services.AddSingleton<ISamlEndpointRouter>(resolver => new SamlEndpointRouter(endpointPathToNameMap, resolver.GetServices<SamlEndpointMapping>(), resolver.GetRequiredService<ILogger<SamlEndpointRouter>>()));

            // These endpoint names are the same three used as values in the path map above.
            builder.AddSamlEndpoint<Saml2MetadataEndpoint>(SamlEndpointName.Metadata);
            builder.AddSamlEndpoint<Saml2SingleSignOnEndpoint>(SamlEndpointName.Saml2Sso);
            builder.AddSamlEndpoint<Saml2SingleLogoutEndpoint>(SamlEndpointName.Saml2Slo);

            // The core services use plain AddTransient, and single-service resolution takes the
            // last registration, so a custom implementation of any of these must be registered
            // after AddSamlPlugin.
            builder.Services.AddTransient<ISaml2SingleSignOnRequestValidator, Saml2SingleSignOnRequestValidator>();
            builder.Services.AddTransient<ISaml2SingleLogoutRequestValidator, Saml2SingleLogoutRequestValidator>();
            builder.Services.AddTransient<IIdentityProviderMetadataGenerator, IdentityProviderMetadataGenerator>();
            builder.Services.AddTransient<ISaml2SingleSignOnInteractionGenerator, Saml2SingleSignOnInteractionGenerator>();
            builder.Services.AddTransient<ISaml2SingleSignOnResponseGenerator, Saml2SingleSignOnResponseGenerator>();
            builder.Services.AddTransient<ISaml2SingleLogoutResponseGenerator, Saml2SingleLogoutResponseGenerator>();
            builder.Services.AddTransient<ISamlPersistedGrantService, SamlPersistedGrantService>();
            builder.Services.AddTransient<ISamlBindingService, SamlBindingService>();
            builder.Services.AddTransient<ISamlSigningService, SamlSigningService>();
            builder.Services.AddTransient<ISamlSignatureValidationService, IdentityServer4.Saml.Services.Interfaces.SamlSignatureValidationService>();
            builder.Services.AddTransient<ISamlEncryptionService, SamlEncryptionService>();
            builder.Services.AddTransient<ISamlDecryptionService, IdentityServer4.Saml.Services.Interfaces.SamlDecryptionService>();
            builder.Services.AddTransient<IdentityServer4.Saml.Services.Interfaces.IDateTimeService, SystemClockDateTimeService>();
            builder.Services.AddTransient<ISamlTimeComparer, SamlTimeComparer>();
            builder.Services.AddTransient<ISaml2SloRequestGenerator, Saml2SloRequestGenerator>();
            builder.Services.AddTransient<ISamlSignOutUrlGenerationService, SamlSignOutUrlGenerationService>();

            //use these defaults if no override has been specified (can't use normal .AddX methods because it would end up with multiple implementations added to service collection)
            builder.Services.TryAddTransient<ICustomSaml2SingleSignOnGenerator, DefaultCustomSaml2SingleSignOnGenerator>();
            // A registration made after this call also works, because it becomes the last
            // registration for the interface.
            builder.Services.TryAddTransient<ISamlInteractionService, DefaultSamlInteractionService>();

            // Added without TryAdd, so it sits alongside any IReturnUrlParser registrations that
            // already exist.
            builder.Services.AddTransient<IReturnUrlParser, SamlReturnUrlParser>();

            //add wrapper for IClientConfigurationValidator
            var existingValidator = builder.Services.LastOrDefault(x => x.ServiceType == typeof(IClientConfigurationValidator));

            // Only registrations present at this point are seen; if none exists, no wrapper is
            // added.
            if (existingValidator != null)
            {
                // For a type registration, the concrete type is also registered under itself so
                // the wrapper can resolve it, and the wrapper registration, being last, is what
                // IClientConfigurationValidator resolves to.
                if (existingValidator.ImplementationType != null)
                {
                    builder.Services.AddTransient(existingValidator.ImplementationType);
                    builder.Services.AddTransient<IClientConfigurationValidator, IdentityServer4.Saml.Validation.SamlClientConfigurationValidator>(provider => new IdentityServer4.Saml.Validation.SamlClientConfigurationValidator(provider.GetService(existingValidator.ImplementationType) as IClientConfigurationValidator));
                }
                else if (existingValidator.ImplementationFactory != null)
                {
                    // For a factory registration, the factory delegate's declared return type is
                    // used as the concrete type.
                    var existingType = existingValidator.ImplementationFactory.Method.ReturnType;

                    // A factory declared to return the interface gives no separate type to
                    // register the old validator under, so this throws instead.
                    if (existingType.Name == "IClientConfigurationValidator")
                    {
                        throw new TypeLoadException("Unable to add SamlClientConfigurationValidator. Please register existing implementation and include the concrete type.");
                    }

                    // The original factory is reused under that return type, and the wrapper
                    // resolves the previous validator through it.
                    builder.Services.AddTransient(existingType, existingValidator.ImplementationFactory);
                    builder.Services.AddTransient<IClientConfigurationValidator, IdentityServer4.Saml.Validation.SamlClientConfigurationValidator>(provider => new IdentityServer4.Saml.Validation.SamlClientConfigurationValidator(provider.GetService(existingType) as IClientConfigurationValidator));
                }
            }


            return builder;
        }

        public static IIdentityServerBuilder AddServiceProviderStore<T>(this IIdentityServerBuilder builder)
            where T : class, IServiceProviderStore
        {
            // Transient, so each resolution builds a new store; a second call adds another
            // registration, and the last one wins.
            builder.Services.AddTransient<IServiceProviderStore, T>();

            return builder;
        }

        public static IIdentityServerBuilder AddInMemoryServiceProviders(this IIdentityServerBuilder builder, IEnumerable<IdentityServer4.Saml.Models.ServiceProvider> serviceProviders)
        {
            // The sequence is registered as the singleton IEnumerable<ServiceProvider>, the same
            // instance for the application's lifetime.
            builder.Services.AddSingleton(serviceProviders);

            builder.AddServiceProviderStore<InMemoryServiceProviderStore>();

            return builder;
        }

      

        /// <summary>
        /// Registers the handler as transient plus a singleton SamlEndpointMapping from the
        /// endpoint name to the handler type; the router collects all such mappings through
        /// GetServices.
        /// </summary>
        internal static IIdentityServerBuilder AddSamlEndpoint<T>(this IIdentityServerBuilder builder, SamlEndpointName endpoint)
            where T : class, IEndpointHandler
        {
            builder.Services.AddTransient<T>();
            builder.Services.AddSingleton(new SamlEndpointMapping { Endpoint = endpoint, Handler = typeof(T) });

            return builder;
        }
    }
}

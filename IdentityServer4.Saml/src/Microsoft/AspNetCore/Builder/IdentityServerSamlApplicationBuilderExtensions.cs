/*
 * Adds the SAML middleware to the pipeline after a startup check of required services. The check
 * resolves a logger factory, then in a temporary scope requires a service provider store and
 * probes the signing credential's private key. Each failure is logged as critical and thrown, so
 * the app stops before the middleware is added.
 */
using IdentityServer4.Models;
using IdentityServer4.Saml.Hosting;
using IdentityServer4.Saml.Stores.Interfaces;
using IdentityServer4.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Security.Cryptography;

namespace Microsoft.AspNetCore.Builder
{
    public static class IdentityServerSamlApplicationBuilderExtensions
    {
        public static IApplicationBuilder UseIdentityServerSamlPlugin(this IApplicationBuilder app)
        {
            // Validation runs first, so misconfiguration throws while the pipeline is built rather
            // than on the first SAML request.
            app.Validate();
            return app.UseMiddleware<IdentityServerSamlMiddleware>();
        }

        internal static void Validate(this IApplicationBuilder app)
        {
            var loggerFactory = app.ApplicationServices.GetService(typeof(Microsoft.Extensions.Logging.ILoggerFactory)) as Microsoft.Extensions.Logging.ILoggerFactory;

            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            var logger = loggerFactory.CreateLogger("IdentityServer4.Saml.Startup");

            // A scope lets scoped registrations, such as a store, be resolved at startup, and
            // disposes them when the check ends.
            using (var serviceScope = app.ApplicationServices.GetService<IServiceScopeFactory>().CreateScope())
            {
                var services = serviceScope.ServiceProvider;

                var serviceProvidersStore = (IServiceProviderStore)services.GetService(typeof(IServiceProviderStore));

                if (serviceProvidersStore == null)
                {
                    logger.LogCritical("No storage mechanism for SAML service providers specified. Use the 'AddInMemoryServiceProviders' extension method to register a development version.");

                    throw new InvalidOperationException("No storage mechanism for SAML service providers specified. Use the 'AddInMemoryServiceProviders' extension method to register a development version.");
                }

                var keyMaterialService = (IKeyMaterialService)services.GetService(typeof(IKeyMaterialService));
                // Waits synchronously on the async call because this method is not async.
                var credentials = keyMaterialService.GetSigningCredentialsAsync().Result;
                // Missing credentials or a key that is not an X509SecurityKey leave x509Key null,
                // and the probe below then does nothing.
                var x509Key = credentials?.Key as Microsoft.IdentityModel.Tokens.X509SecurityKey;

                try
                {
                    // PrivateKey is read only for its side effect: a CryptographicException here
                    // is taken to mean the key is unusable for signing.
                    var privateKey = x509Key?.PrivateKey;
                }
                catch (CryptographicException)
                {
                    logger.LogCritical("Invalid signing key type. Unable to find private key.");
                    throw new InvalidOperationException("Invalid signing key type. Unable to find private key.");
                }
            }
        }
    }
}

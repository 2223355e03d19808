/*
 * Seeds a sample implicit-flow client into the IdentityServer configuration store when a client
 * URL is configured. Initialize reads the bound options, puts the URL's origin and callback paths
 * on the static SampleClient, and adds the client to both configuration contexts only if no client
 * with its id exists yet. Because SampleClient is static, whatever Initialize appends to its lists
 * stays there for every instance of this class.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Bootstrap
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Entities.Services;
    using GalviZa.Manager.BusinessLogic.Entities.Options;
    using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
    using GalviZa.Manager.BusinessLogic.Logic.Mappers;
    using IdentityServer4.EntityFramework.DbContexts;
    using IdentityServer4.Models;
    using Microsoft.AspNetCore.Identity;
    using Microsoft.Extensions.Options;


    public class BetaBootstrap
    {
        private readonly ConfigurationDbContext configurationContext;
        private readonly ExtendedConfigurationDbContext extendedConfigurationContext;
        private readonly ILookupNormalizer normalizer;
        private readonly BetaBootstrapConfiguration configuration;

        public BetaBootstrap(ConfigurationDbContext configurationContext,
            ExtendedConfigurationDbContext extendedConfigurationContext,
            ILookupNormalizer normalizer,
            IOptions<BetaBootstrapConfiguration> options)
        {
            this.configurationContext = configurationContext ?? throw new ArgumentNullException(nameof(configurationContext));
            this.extendedConfigurationContext = extendedConfigurationContext ?? throw new ArgumentNullException(nameof(extendedConfigurationContext));
            this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));

            if (options == null) throw new ArgumentNullException(nameof(options));

            this.configuration = options.Value;
        }

        /// <summary>
        /// Does nothing unless ClientUrl is non-blank and parses as an absolute URI. The entities
        /// are only added to the contexts, so they reach the database only once those contexts are
        /// saved.
        /// </summary>
        public void Initialize()
        {
            if (!string.IsNullOrWhiteSpace(configuration.ClientUrl) && Uri.TryCreate(configuration.ClientUrl, UriKind.Absolute, out var clientUri))
            {
                // fix for localhost
                var clientRoot = configuration.ClientUrl.Replace("*", "localhost");
                var clientOrigin = clientUri.Scheme + "://" + clientUri.Authority;

                SampleClient.AllowedCorsOrigins.Add(clientOrigin);
                SampleClient.RedirectUris.Add(clientRoot + "/signin-oidc");
                SampleClient.PostLogoutRedirectUris.Add(clientRoot + "/signout-callback-oidc");

                // The client is matched only by ClientId, so an existing row is left unchanged and
                // the newly built URLs apply only when it is first created; the extended record is
                // added in the same branch so both stores stay paired.
                if (configurationContext.Clients.All(x => x.ClientId != SampleClient.ClientId))
                {
                    configurationContext.Clients.Add(SampleClient.ToDomain());
                    extendedConfigurationContext.ExtendedClients.Add(SampleClient.ToExtendedClient(normalizer));
                }
            }
        }

        /// <summary>
        /// The URL lists start empty and are filled by Initialize from configuration.
        /// </summary>
        private static readonly Entities.Services.Client SampleClient = new Entities.Services.Client
        {
            ClientId = "admin_ui_sample",
            ClientName = "Admin UI Client Application",
            Description = "Sample Admin UI Client Application to test new users and claims against",

            AllowedGrantTypes = GrantTypes.Implicit.ToList(),
            AllowedScopes = new List<string>
            {
                "openid",
                "profile",
            },

            AllowAccessTokensViaBrowser = true,
            AllowedCorsOrigins = new List<string>(),
            RedirectUris = new List<string>(),
            PostLogoutRedirectUris = new List<string>()
        };
    }
}

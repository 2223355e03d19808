/*
 * Builds the OpenID Connect bootstrap object. The constructor rejects a null identity context,
 * configuration context or lookup normalizer, and each read of Create passes those three stored
 * values to a new OpenIdConnectBootstrap.
 */
using System;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.Api.Hosting
{
        public class OpenIdConnectBootstrapFactory : IOpenIdConnectBootstrapFactory
        {
            private readonly GalviZaDbContext identityContext;
            private readonly AllConfigurationDbContext allConfigurationDbContext;
            private readonly ILookupNormalizer normalizer;

            public OpenIdConnectBootstrapFactory(GalviZaDbContext identityContext, AllConfigurationDbContext allConfigurationDbContext, ILookupNormalizer normalizer)
            {
                this.identityContext = identityContext ?? throw new ArgumentNullException(nameof(identityContext));
                this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
                this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
            }

            /// <summary>
            /// Returns a new instance on every read rather than a cached one, so each caller gets
            /// its own bootstrap object.
            /// </summary>
            public IOpenIdConnectBootstrap Create => new OpenIdConnectBootstrap(identityContext, allConfigurationDbContext, normalizer);
        }
}

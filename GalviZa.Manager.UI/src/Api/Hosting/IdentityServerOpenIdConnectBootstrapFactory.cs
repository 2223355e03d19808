/*
 * Supplies a new IdentityServerOpenIdConnectBootstrap on each read of Create. Every one of them
 * shares the identity context, the IdentityServer configuration context and the normalizer, which
 * are checked for null once at construction.
 */
using System;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.Api.Hosting
{
    public class IdentityServerOpenIdConnectBootstrapFactory : IOpenIdConnectBootstrapFactory
    {
        private GalviZaDbContext identityContext;
        private IdentityServerAllConfigurationDbContext allConfigurationDbContext;
        private ILookupNormalizer normalizer;

        public IdentityServerOpenIdConnectBootstrapFactory(GalviZaDbContext identityContext, IdentityServerAllConfigurationDbContext allConfigurationDbContext, ILookupNormalizer normalizer)
        {
            this.identityContext = identityContext ?? throw new ArgumentNullException(nameof(identityContext));
            this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
            this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        }

        /// <summary>
        /// The identity context is passed first, which is the reverse of the admin UI factory's
        /// order.
        /// </summary>
        public IOpenIdConnectBootstrap Create => new IdentityServerOpenIdConnectBootstrap(identityContext, allConfigurationDbContext, normalizer);
    }
}

/*
 * Supplies a new DuendeOpenIdConnectBootstrap on each read of Create. Every one of them shares the
 * identity context, the Duende configuration context and the normalizer, which are checked for
 * null once at construction.
 */
using System;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap.IdentityServerDuende;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.Api.Hosting.IdentityServerDuende {
    public class DuendeOpenIdConnectBootstrapFactory : IOpenIdConnectBootstrapFactory {
        private GalviZaDbContext identityContext;
        private DuendeAllConfigurationDbContext allConfigurationDbContext;
        private ILookupNormalizer normalizer;

        /// <summary>
        /// The first null argument throws ArgumentNullException with its name.
        /// </summary>
        public DuendeOpenIdConnectBootstrapFactory(
            GalviZaDbContext identityContext,
            DuendeAllConfigurationDbContext allConfigurationDbContext,
            ILookupNormalizer normalizer
        ) {
            this.identityContext = identityContext ?? throw new ArgumentNullException(nameof(identityContext));
            this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
            this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        }

        /// <summary>
        /// Here the identity context comes first, unlike in the admin UI factory.
        /// </summary>
        public IOpenIdConnectBootstrap Create => new DuendeOpenIdConnectBootstrap(identityContext, allConfigurationDbContext, normalizer);
    }
}

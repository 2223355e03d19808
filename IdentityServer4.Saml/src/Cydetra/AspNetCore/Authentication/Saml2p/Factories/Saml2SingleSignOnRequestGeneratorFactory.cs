/*
 * Produces a fresh single sign-on request generator on each call to Create. It combines the
 * caller's SamlSpOptions with the binding service, date-time service, HTTP context accessor and
 * logger that were injected once. Null dependencies throw ArgumentNullException at construction,
 * so a missing registration fails early rather than when the first sign-in request is built.
 */
using System;
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Generators;
using IdentityServer4.Saml.Generators.Interfaces;
using IdentityServer4.Saml.Services.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories
{
    public class Saml2SingleSignOnRequestGeneratorFactory : ISamlFactory<ISaml2SingleSignOnRequestGenerator>
    {
        private readonly ISamlBindingService bindingService;
        private readonly IDateTimeService dateTimeService;
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly ILogger<ISaml2SingleSignOnRequestGenerator> logger;

        public Saml2SingleSignOnRequestGeneratorFactory(ISamlBindingService bindingService, IDateTimeService dateTimeService, IHttpContextAccessor httpContextAccessor,
            ILogger<ISaml2SingleSignOnRequestGenerator> logger)
        {
            this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
            this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public ISaml2SingleSignOnRequestGenerator Create(SamlSpOptions options)
        {
            // Nothing is cached, so the options passed on each call apply directly to the
            // generator returned by that call.
            return new Saml2SingleSignOnRequestGenerator(bindingService, dateTimeService, httpContextAccessor, options, logger);
        }
    }
}

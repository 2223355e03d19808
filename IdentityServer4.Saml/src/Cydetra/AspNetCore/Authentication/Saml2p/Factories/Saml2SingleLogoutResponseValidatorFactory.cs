/*
 * Creates a new single logout response validator for each SamlSpOptions passed to Create. It
 * reuses the time comparer, signature validation service, HTTP context accessor and logger that
 * were injected into the factory once. The constructor rejects any null dependency with
 * ArgumentNullException, so a misconfigured registration surfaces as soon as the factory is
 * resolved.
 */
using System;
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Saml.Validation;
using IdentityServer4.Saml.Validation.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories
{
    public class Saml2SingleLogoutResponseValidatorFactory : ISamlFactory<ISaml2SingleLogoutSPResponseValidator>
    {
        private readonly ISamlTimeComparer timeComparer;
        private readonly ISamlSignatureValidationService signatureValidationService;
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly ILogger<ISaml2SingleLogoutSPResponseValidator> logger;

        public Saml2SingleLogoutResponseValidatorFactory(ISamlTimeComparer timeComparer, ISamlSignatureValidationService signatureValidationService, IHttpContextAccessor httpContextAccessor,
            ILogger<ISaml2SingleLogoutSPResponseValidator> logger)
        {
            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public ISaml2SingleLogoutSPResponseValidator Create(SamlSpOptions options)
        {
            // Here options comes before the context accessor, which is the reverse of the single
            // sign-on validator factory; keep the order matching this validator's constructor.
            return new Saml2SingleLogoutSPResponseValidator(timeComparer,
                signatureValidationService,
                options,
                httpContextAccessor,
                logger);
        }
    }
}

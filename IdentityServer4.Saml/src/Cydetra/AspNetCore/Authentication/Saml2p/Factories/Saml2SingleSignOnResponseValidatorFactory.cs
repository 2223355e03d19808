/*
 * Builds single sign-on response validators on demand. Each Create call pairs the caller's
 * SamlSpOptions with the time comparer, signature validation service, decryption service, HTTP
 * context accessor and logger that the factory received once. Compared with the logout validator
 * factory, the decryption service is the one extra dependency. Every dependency is null-checked in
 * the constructor, so a misregistration shows up when the factory is built.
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
    public class Saml2SingleSignOnResponseValidatorFactory : ISamlFactory<ISaml2SingleSignOnResponseValidator>
    {
        private readonly ISamlTimeComparer timeComparer;
        private readonly ISamlSignatureValidationService signatureValidationService;
        private readonly ISamlDecryptionService decryptionService;
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly ILogger<ISaml2SingleSignOnResponseValidator> logger;

        public Saml2SingleSignOnResponseValidatorFactory(ISamlTimeComparer timeComparer, ISamlSignatureValidationService signatureValidationService, ISamlDecryptionService decryptionService, IHttpContextAccessor httpContextAccessor,
            ILogger<ISaml2SingleSignOnResponseValidator> logger)
        {
            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));            
            this.decryptionService = decryptionService ?? throw new ArgumentNullException(nameof(decryptionService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public ISaml2SingleSignOnResponseValidator Create(SamlSpOptions options)
        {
            // Here the context accessor comes before options, unlike the logout validator factory;
            // the order must match this validator's constructor.
            return new Saml2SingleSignOnResponseValidator(timeComparer,
                signatureValidationService,
                decryptionService,
                httpContextAccessor,
                options,
                logger);
        }
    }
}

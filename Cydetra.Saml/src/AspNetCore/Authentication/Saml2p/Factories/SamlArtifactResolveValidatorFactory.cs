/*
 * Creates a SamlArtifactResolutionValidator bound to one SamlSpOptions. It reuses the signature
 * validation service, time comparer and logger given at construction, and the constructor rejects
 * a null for any of them.
 */
using System;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories
{
    public class SamlArtifactResolveValidatorFactory : ISamlFactory<ISamlArtifactResolveValidator>
    {
        private readonly ISamlSignatureValidationService signatureValidationService;
        private readonly ISamlTimeComparer timeComparer;
        private readonly ILogger<ISamlArtifactResolveValidator> logger;
        
        public SamlArtifactResolveValidatorFactory(ISamlSignatureValidationService signatureValidationService, ISamlTimeComparer timeComparer, ILogger<ISamlArtifactResolveValidator> logger)
        {
            this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Returns a new validator on every call, and the options are passed through without being
        /// checked here.
        /// </summary>
        public ISamlArtifactResolveValidator Create(SamlSpOptions options) =>
            new SamlArtifactResolutionValidator(signatureValidationService, timeComparer, options, logger);
    }
}

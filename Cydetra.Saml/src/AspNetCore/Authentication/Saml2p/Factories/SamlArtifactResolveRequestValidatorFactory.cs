/*
 * Creates the validator for artifact resolve requests that the service provider receives, one per
 * SamlSpOptions. Signature validation, time comparison and the logger are shared by every
 * validator it makes. The message destination validator comes from another factory and is created
 * from the same options on each call, so destination checks follow the options passed in.
 */
using System;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories
{
    public class SamlArtifactResolveRequestValidatorFactory : ISamlFactory<ISamlArtifactResolveSpRequestValidator>
    {
        private readonly ISamlTimeComparer timeComparer;
        private readonly ISamlSignatureValidationService signatureValidationService;
        private readonly ISamlFactory<ISamlMessageDestinationValidator> messageDestinationValidatorFactory;
        private readonly ILogger<ISamlArtifactResolveSpRequestValidator> logger;
        
        public SamlArtifactResolveRequestValidatorFactory(ISamlTimeComparer timeComparer, ISamlSignatureValidationService signatureValidationService, 
            ISamlFactory<ISamlMessageDestinationValidator> messageDestinationValidatorFactory, ILogger<ISamlArtifactResolveSpRequestValidator> logger)
        {
            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
            this.messageDestinationValidatorFactory = messageDestinationValidatorFactory ?? throw new ArgumentNullException(nameof(messageDestinationValidatorFactory));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// The destination validator is built first through the injected factory and then handed in
        /// along with the options, so each call yields a fresh pair.
        /// </summary>
        public ISamlArtifactResolveSpRequestValidator Create(SamlSpOptions options) =>
            new SamlArtifactResolveSpRequestValidator(signatureValidationService, timeComparer, messageDestinationValidatorFactory.Create(options), options, logger);
    }
}

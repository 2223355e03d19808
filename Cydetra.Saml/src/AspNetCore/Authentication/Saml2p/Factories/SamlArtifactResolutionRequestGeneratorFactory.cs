/*
 * Produces an ISamlArtifactResolutionRequestGenerator for a given SamlSpOptions. It combines four
 * services, injected once and checked for null at construction, with a signing certificate store
 * that is built from the options on each call.
 */
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Generators;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories
{
    public class SamlArtifactResolutionRequestGeneratorFactory : ISamlFactory<ISamlArtifactResolutionRequestGenerator>
    {
        private readonly IDateTimeService dateTimeService;
        private readonly ISamlBindingService bindingService;
        private readonly ILogger<ISamlArtifactResolutionRequestGenerator> logger;
        private readonly ISamlMessageXmlSerializer samlMessageXmlSerializer;
        
        public SamlArtifactResolutionRequestGeneratorFactory(IDateTimeService dateTimeService, ISamlBindingService bindingService, ILogger<ISamlArtifactResolutionRequestGenerator> logger, ISamlMessageXmlSerializer samlMessageXmlSerializer)
        {
            this.dateTimeService = dateTimeService ?? throw new System.ArgumentNullException(nameof(dateTimeService));
            this.bindingService = bindingService ?? throw new System.ArgumentNullException(nameof(bindingService));
            this.logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
            this.samlMessageXmlSerializer = samlMessageXmlSerializer ?? throw new System.ArgumentNullException(nameof(samlMessageXmlSerializer));
        }
        
        /// <summary>
        /// Each call wraps the options in a new SamlOptionsKeyService and
        /// SamlSigningCertificateStore, so a generator uses the signing key material of the options
        /// it was made from. When options is null, options?.SigningOptions passes null signing
        /// options rather than throwing at that access.
        /// </summary>
        public ISamlArtifactResolutionRequestGenerator Create(SamlSpOptions options) => 
            new SamlArtifactResolutionRequestGenerator(dateTimeService, bindingService, new SamlSigningCertificateStore(new SamlOptionsKeyService(options)), 
                options?.SigningOptions, logger, samlMessageXmlSerializer);
    }
}

/*
 * Builds logout response generators for one set of SP options. Injected services go to every
 * generator, while the signing certificate store is made per call from the options' keys. Besides
 * the whole options object, its CspOptions and SigningOptions are passed as separate arguments.
 */
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Generators;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories;

public class SamlSingleLogoutResponseGeneratorFactory : ISamlFactory<ISamlSingleLogoutResponseGenerator>
{
	private readonly ISamlBindingService bindingService;
	private readonly IDateTimeService dateTimeService;
	private readonly ISamlArtifactService artifactService;
	private readonly ISamlArtifactStore artifactStore;
	private readonly ILogger<ISamlSingleLogoutResponseGenerator> logger;
	private readonly ISamlMessageXmlSerializer samlMessageXmlSerializer;

	public SamlSingleLogoutResponseGeneratorFactory(
		ISamlBindingService bindingService,
		IDateTimeService dateTimeService,
		ISamlArtifactService artifactService,
		ISamlArtifactStore artifactStore,
		ILogger<ISamlSingleLogoutResponseGenerator> logger,
		ISamlMessageXmlSerializer samlMessageXmlSerializer)
	{
		this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
		this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
		this.artifactService = artifactService ?? throw new ArgumentNullException(nameof(artifactService));
		this.artifactStore = artifactStore ?? throw new ArgumentNullException(nameof(artifactStore));
		this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
		this.samlMessageXmlSerializer = samlMessageXmlSerializer;
	}

	public ISamlSingleLogoutResponseGenerator Create(SamlSpOptions options)
	{
		// A new store per call ties signing to the keys in these options.
		var signingCertificateStore = new SamlSigningCertificateStore(new SamlOptionsKeyService(options));

		// Positional order matters: options, then CspOptions, then SigningOptions.
		return new SamlSingleLogoutResponseGenerator(
			bindingService,
			dateTimeService,
			artifactService,
			signingCertificateStore,
			artifactStore,
			options,
			options?.CspOptions,
			options?.SigningOptions,
			logger,
			samlMessageXmlSerializer);
	}
}

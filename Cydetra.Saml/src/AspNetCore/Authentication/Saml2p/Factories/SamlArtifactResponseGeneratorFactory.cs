/*
 * Builds an SP artifact response generator for one set of SP options. Services injected in the
 * constructor are held and handed to each generator unchanged, while a signing certificate store
 * is created anew on every Create from the keys in the given options. The constructor throws
 * ArgumentNullException for any null dependency.
 */
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Generators;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories;

public class SamlArtifactResponseGeneratorFactory : ISamlFactory<ISamlArtifactResponseGenerator>
{
	private readonly ISamlBindingService bindingService;
	private readonly ISamlSigningService signingService;
	private readonly IDateTimeService dateTimeService;
	private readonly ISamlTimeComparer timeComparer;
	private readonly ISamlArtifactStore artifactStore;
	/// <summary>
	/// The logger is typed for the generator interface, so entries from generators built here are
	/// logged under the generator's category, not the factory's.
	/// </summary>
	private readonly ILogger<ISamlArtifactResponseGenerator> logger;
	private readonly ISamlMessageXmlSerializer samlMessageXmlSerializer;


	public SamlArtifactResponseGeneratorFactory(
		ISamlBindingService bindingService,
		ISamlSigningService signingService,
		IDateTimeService dateTimeService,
		ISamlTimeComparer timeComparer,
		ISamlArtifactStore artifactStore,
		ILogger<ISamlArtifactResponseGenerator> logger,
		ISamlMessageXmlSerializer samlMessageXmlSerializer)
	{
		this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
		this.signingService = signingService ?? throw new ArgumentNullException(nameof(signingService));
		this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
		this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
		this.artifactStore = artifactStore ?? throw new ArgumentNullException(nameof(artifactStore));
		this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
		this.samlMessageXmlSerializer = samlMessageXmlSerializer ?? throw new ArgumentNullException(nameof(samlMessageXmlSerializer));
	}

	public ISamlArtifactResponseGenerator Create(SamlSpOptions options)
	{
		// A new store per call, so each generator signs with the keys of the options it was
		// created for.
		var signingCertificateStore = new SamlSigningCertificateStore(new SamlOptionsKeyService(options));

		// Arguments are positional and must follow the generator constructor's order; options goes
		// in whole and its SigningOptions again separately.
		return new SamlSpArtifactResponseGenerator(
			bindingService,
			signingService,
			dateTimeService,
			timeComparer,
			signingCertificateStore,
			artifactStore,
			options,
			options.SigningOptions,
			logger,
			samlMessageXmlSerializer
			);
	}
}

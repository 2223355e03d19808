/*
 * Builds single sign-on request generators for one set of SP options. The constructor stores
 * shared binding, time, artifact, serializer and HttpContext services, and each Create adds a
 * signing certificate store built from the options' keys. The options object and its
 * SigningOptions are passed as separate arguments.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Generators;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories;

public class SamlSingleSignOnRequestGeneratorFactory : ISamlFactory<ISamlSingleSignOnRequestGenerator>
{
	private readonly ISamlBindingService bindingService;
	private readonly IDateTimeService dateTimeService;
	private readonly IHttpContextAccessor httpContextAccessor;
	private readonly ISamlArtifactService artifactService;
	private readonly ISamlArtifactStore artifactStore;
	private readonly ILogger<ISamlSingleSignOnRequestGenerator> logger;
	/// <summary>
	/// Injected under ISamlMessageXmlSerializer and passed as the generator's serializer argument.
	/// </summary>
	private readonly ISamlMessageXmlSerializer samlRequestSerializer;

	public SamlSingleSignOnRequestGeneratorFactory(
		ISamlBindingService bindingService,
		IDateTimeService dateTimeService,
		IHttpContextAccessor httpContextAccessor,
		ISamlArtifactService artifactService,
		ISamlArtifactStore artifactStore,
		ILogger<ISamlSingleSignOnRequestGenerator> logger,
		ISamlMessageXmlSerializer samlRequestSerializer)
	{
		this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
		this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
		this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
		this.artifactService = artifactService ?? throw new ArgumentNullException(nameof(artifactService));
		this.artifactStore = artifactStore ?? throw new ArgumentNullException(nameof(artifactStore));
		this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
		this.samlRequestSerializer = samlRequestSerializer ?? throw new ArgumentNullException(nameof(samlRequestSerializer));

	}

	public ISamlSingleSignOnRequestGenerator Create(SamlSpOptions options)
	{
		// Created per call, so the generator signs with the certificates of these options.
		var signingCertificateStore = new SamlSigningCertificateStore(new SamlOptionsKeyService(options));

		// Positional arguments: keep this order in step with the generator constructor.
		return new SamlSingleSignOnRequestGenerator(
			bindingService,
			dateTimeService,
			artifactService,
			signingCertificateStore,
			artifactStore,
			httpContextAccessor,
			options,
			options?.SigningOptions,
			logger,
			samlRequestSerializer);
	}
}

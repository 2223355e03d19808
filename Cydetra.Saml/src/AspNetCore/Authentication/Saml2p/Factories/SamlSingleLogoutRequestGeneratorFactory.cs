/*
 * Builds logout request generators for one set of SP options. The constructor stores the shared
 * binding, time, artifact, serializer and NameID services, and each Create pairs them with a
 * certificate store built from the options' keys.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Generators;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories;

public class SamlSingleLogoutRequestGeneratorFactory : ISamlFactory<ISamlSingleLogoutRequestGenerator>
{
	private readonly ISamlBindingService bindingService;
	private readonly IDateTimeService dateTimeService;
	private readonly IHttpContextAccessor httpContextAccessor;
	private readonly ISamlArtifactService artifactService;
	private readonly ISamlArtifactStore artifactStore;
	private readonly ILogger<ISamlSingleLogoutRequestGenerator> logger;
	private readonly ISamlMessageXmlSerializer samlMessageXmlSerializer;
	private readonly ISamlNameIdService nameIdService;

	public SamlSingleLogoutRequestGeneratorFactory(
		ISamlBindingService bindingService,
		IDateTimeService dateTimeService,
		ISamlArtifactService artifactService,
		ISamlArtifactStore artifactStore,
		IHttpContextAccessor httpContextAccessor,
		ILogger<ISamlSingleLogoutRequestGenerator> logger,
		ISamlMessageXmlSerializer samlRequestSerializer,
		ISamlNameIdService nameIdService)
	{
		this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
		this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
		this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
		this.artifactService = artifactService ?? throw new ArgumentNullException(nameof(artifactService));
		this.artifactStore = artifactStore ?? throw new ArgumentNullException(nameof(artifactStore));
		this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
		this.samlMessageXmlSerializer = samlRequestSerializer ?? throw new ArgumentNullException(nameof(samlRequestSerializer));
		this.nameIdService = nameIdService;

	}

	public ISamlSingleLogoutRequestGenerator Create(SamlSpOptions options)
	{
		// Built per call, so certificates follow the options passed to this Create.
		var signingCertificateStore = new SamlSigningCertificateStore(new SamlOptionsKeyService(options));

		// Positional arguments must match the generator constructor; nameIdService comes third
		// here, before artifactService.
		return new SamlSingleLogoutRequestGenerator(
			bindingService,
			dateTimeService,
			nameIdService,
			artifactService,
			signingCertificateStore,
			artifactStore,
			httpContextAccessor,
			options,
			options?.SigningOptions,
			logger,
			samlMessageXmlSerializer);
	}
}

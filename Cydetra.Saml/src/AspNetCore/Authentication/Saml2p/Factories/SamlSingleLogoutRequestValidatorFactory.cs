/*
 * Builds the SP-side validator for incoming logout requests. Besides passing on the injected
 * services, each Create asks the injected destination-validator factory for a validator built from
 * the same options, so both checks run against one configuration.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories;

public class SamlSingleLogoutRequestValidatorFactory : ISamlFactory<ISamlSingleLogoutSpRequestValidator>
{
	private readonly ISamlTimeComparer timeComparer;
	private readonly ISamlSignatureValidationService signatureValidationService;
	private readonly IHttpContextAccessor httpContextAccessor;
	/// <summary>
	/// Held as a factory, not a validator, because each destination validator is tied to a specific
	/// options instance.
	/// </summary>
	private readonly ISamlFactory<ISamlMessageDestinationValidator> messageDestinationValidatorFactory;
	private readonly ISamlNameIdService nameIdService;
	private readonly ISamlEndpointService endpointService;
	private readonly ILogger<ISamlSingleLogoutSpRequestValidator> logger;

	public SamlSingleLogoutRequestValidatorFactory(
			ISamlTimeComparer timeComparer,
			ISamlSignatureValidationService signatureValidationService,
			ISamlEndpointService endpointService,
			IHttpContextAccessor httpContextAccessor,
			ISamlFactory<ISamlMessageDestinationValidator> messageDestinationValidatorFactory,
			ISamlNameIdService nameIdService,
			ILogger<ISamlSingleLogoutSpRequestValidator> logger)
	{
		this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
		this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
		this.endpointService = endpointService ?? throw new ArgumentNullException(nameof(endpointService));
		this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
		this.messageDestinationValidatorFactory = messageDestinationValidatorFactory ?? throw new ArgumentNullException(nameof(messageDestinationValidatorFactory));
		this.nameIdService = nameIdService;
		this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
	}

	public ISamlSingleLogoutSpRequestValidator Create(SamlSpOptions options)
	{
		return new SamlSingleLogoutSpRequestValidator(
			timeComparer,
			signatureValidationService,
			nameIdService,
			endpointService,
			messageDestinationValidatorFactory.Create(options),
			options,
			logger);
	}
}

/*
 * Builds SP-side validators for logout responses. Each Create joins the injected time comparer,
 * signature validation service and logger with a destination validator made by the injected
 * factory for the same options.
 */
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories;

public class SamlSingleLogoutResponseValidatorFactory : ISamlFactory<ISamlSingleLogoutSpResponseValidator>
{
	private readonly ISamlTimeComparer timeComparer;
	private readonly ISamlSignatureValidationService signatureValidationService;
	private readonly ISamlFactory<ISamlMessageDestinationValidator> messageDestinationValidatorFactory;
	private readonly ILogger<ISamlSingleLogoutSpResponseValidator> logger;

	public SamlSingleLogoutResponseValidatorFactory(
		ISamlTimeComparer timeComparer,
		ISamlSignatureValidationService signatureValidationService,
		ISamlFactory<ISamlMessageDestinationValidator> messageDestinationValidatorFactory,
		ILogger<ISamlSingleLogoutSpResponseValidator> logger)
	{
		this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
		this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
		this.messageDestinationValidatorFactory = messageDestinationValidatorFactory ?? throw new ArgumentNullException(nameof(messageDestinationValidatorFactory));
		this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
	}

	public ISamlSingleLogoutSpResponseValidator Create(SamlSpOptions options)
	{
		// Here options comes before the destination validator, the opposite of the logout request
		// validator's order, so keep the argument order when editing.
		return new SamlSingleLogoutSpResponseValidator(
		timeComparer,
		signatureValidationService,
		options,
		messageDestinationValidatorFactory.Create(options),
		logger);
	}
}

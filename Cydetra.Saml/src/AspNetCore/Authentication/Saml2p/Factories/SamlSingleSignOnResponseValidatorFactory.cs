/*
 * Builds the validator for single sign-on responses for one set of SP options. Each Create
 * assembles a validation context factory from the HttpContext accessor and two parsers, one for
 * plain responses and one for artifact response wrappers, both built from the shared decryption
 * service and these options. A destination validator from the injected factory for the same
 * options is added too, along with the injected time, signature, decryption and override services.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation;
using Cydetra.Saml.Validation.Factories;
using Cydetra.Saml.Validation.Parsers;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories;

public class SamlSingleSignOnResponseValidatorFactory : ISamlFactory<ISamlSingleSignOnResponseValidator>
{
	private readonly IDateTimeService dateTimeService;
	/// <summary>
	/// Required: a null override makes the constructor throw like the other dependencies.
	/// </summary>
	private readonly ICustomSamlValidationOverride customSamlValidationOverride;
	private readonly IHttpContextAccessor httpContextAccessor;
	private readonly ISamlTimeComparer timeComparer;
	private readonly ISamlSignatureValidationService signatureValidationService;
	private readonly ISamlDecryptionService decryptionService;
	private readonly ISamlFactory<ISamlMessageDestinationValidator> messageDestinationValidatorFactory;
	private readonly ILogger<ISamlSingleSignOnResponseValidator> logger;

	public SamlSingleSignOnResponseValidatorFactory(
			IDateTimeService dateTimeService,
			ICustomSamlValidationOverride customSamlValidationOverride,
			IHttpContextAccessor httpContextAccessor,
			ISamlTimeComparer timeComparer,
			ISamlSignatureValidationService signatureValidationService,
			ISamlDecryptionService decryptionService,
			ISamlFactory<ISamlMessageDestinationValidator> messageDestinationValidatorFactory,
			ILogger<ISamlSingleSignOnResponseValidator> logger)
	{
		this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
		this.customSamlValidationOverride = customSamlValidationOverride ?? throw new ArgumentNullException(nameof(customSamlValidationOverride));
		this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
		this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
		this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
		this.messageDestinationValidatorFactory = messageDestinationValidatorFactory ?? throw new ArgumentNullException(nameof(messageDestinationValidatorFactory));
		this.decryptionService = decryptionService ?? throw new ArgumentNullException(nameof(decryptionService));
		this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
	}

	public ISamlSingleSignOnResponseValidator Create(SamlSpOptions options)
	{
		// The decryption service reaches both parsers and the validator, so all three decrypt with
		// the same service.
		return new SamlSingleSignOnResponseValidator(
			dateTimeService,
			customSamlValidationOverride,
			new SamlMessageValidationContextFactory(httpContextAccessor, new SamlResponseParser(decryptionService, options), new SamlArtifactResponseWrapperParser(decryptionService, options)),
			timeComparer,
			signatureValidationService,
			decryptionService,
			messageDestinationValidatorFactory.Create(options),
			options,
			logger);
	}
}

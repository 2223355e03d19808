/*
 * Validates a SAML single sign-on response by turning the incoming parameters into a shared
 * validation context and running a fixed list of validators over it. Validators do not wrap one
 * another here. Each one reads the context and records errors on it, so every validator runs even
 * after an earlier one has failed. A custom override hook then runs with the same context. The
 * context is finally turned into a SamlMessageValidationResult, which is logged and converted into
 * the SamlValidationResult the caller receives.
 */
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation.Errors;
using Cydetra.Saml.Validation.Validators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;


namespace Cydetra.Saml.Validation
{
    public class SamlSingleSignOnResponseValidator : ISamlSingleSignOnResponseValidator
    {
        private readonly IDateTimeService dateTimeService;
        private readonly ICustomSamlValidationOverride customSamlValidationOverride;
        private readonly ISamlMessageValidationContextFactory validationContextFactory;
        private readonly ISamlTimeComparer timeComparer;
        private readonly ISamlSignatureValidationService signatureValidationService;
        private readonly ISamlDecryptionService samlDecryptionService;
        private readonly ISamlMessageDestinationValidator messageDestinationValidator;
        private readonly SamlSpOptions samlOptions;
        private readonly ILogger<ISamlSingleSignOnResponseValidator> logger;

        #region Constructor

        /// <summary>
        /// All nine dependencies are required. The date/time, decryption and signature services are
        /// passed into the validators built in GetMessageValidators.
        /// </summary>
        public SamlSingleSignOnResponseValidator(
            IDateTimeService dateTimeService,
            ICustomSamlValidationOverride customSamlValidationOverride,
            ISamlMessageValidationContextFactory validationContextFactory,
            ISamlTimeComparer timeComparer,
            ISamlSignatureValidationService signatureValidationService, 
            ISamlDecryptionService samlDecryptionService,
            ISamlMessageDestinationValidator messageDestinationValidator,
            SamlSpOptions samlOptions,
            ILogger<ISamlSingleSignOnResponseValidator> logger)
        {
            this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
            this.customSamlValidationOverride = customSamlValidationOverride ?? throw new ArgumentNullException(nameof(customSamlValidationOverride));
            this.validationContextFactory = validationContextFactory ?? throw new ArgumentNullException(nameof(validationContextFactory));
            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
            this.messageDestinationValidator = messageDestinationValidator ?? throw new ArgumentNullException(nameof(messageDestinationValidator));
            this.samlDecryptionService = samlDecryptionService ?? throw new ArgumentNullException(nameof(samlDecryptionService));
            this.samlOptions = samlOptions ?? throw new ArgumentNullException(nameof(samlOptions));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Argument checks throw, but message problems are returned as an error result. A blank
        /// entityId raises ArgumentException, while the other blank strings raise
        /// ArgumentNullException.
        /// </summary>
        public async Task<SamlValidationResult> Validate(System.Collections.Specialized.NameValueCollection parameters,
            string bindingType,
            string rawUrl,
            string entityId,
            IdentityProvider identityProvider, 
            ClaimsPrincipal subject = null)
        {
            logger.LogDebug("Starting SAML SSO response validation");

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            if (String.IsNullOrWhiteSpace(bindingType))
            {
                throw new ArgumentNullException(nameof(bindingType));
            }
            if (String.IsNullOrWhiteSpace(rawUrl))
            {
                throw new ArgumentNullException(nameof(rawUrl));
            }
            if (string.IsNullOrWhiteSpace(entityId))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(entityId));
            }
            if (identityProvider == null)
            {
                throw new ArgumentNullException(nameof(identityProvider));
            }

            // The unvalidated message bundles the caller's inputs with the options, so the context
            // factory can decode the message and every validator sees the same configuration.
            var unvalidated = new UnvalidatedSamlMessage()
            {
                BindingType = bindingType,
                EntityId = entityId,
                RawUrl = rawUrl,
                Parameters = parameters,
                Subject = subject,
                IdentityProvider = identityProvider,
                SamlOptions = samlOptions
            };

            // The factory decodes the message. The decoded text is logged before any validator
            // runs, so it appears in the logs even for messages that later fail.
            var validationContext = await validationContextFactory.CreateResponseValidationContext(unvalidated);

            if (samlOptions.LogSamlMessages)
            {
                logger.LogDebug("Received SAML response:" + "\n" + validationContext.DecodedRawSamlMessage);
            }

            // There is no break on error: each validator runs in list order, and recorded errors
            // accumulate on the context.
            foreach (var validator in GetMessageValidators())
            {
                await validator.Validate(validationContext);
            }

            // The override runs after the built-in validators, so the context it receives already
            // holds every error they recorded.
            await customSamlValidationOverride.ValidateSamlSSOResponse(validationContext);

            var result = new SamlMessageValidationResult(validationContext);

            if (result.IsError)
            {
                foreach (var error in result.Errors)
                {
                    // Every recorded error is logged, including those marked Ignore, which get an
                    // extra suffix.
                    logger.LogError(error.Error + ": " + error.ErrorDescription + (error.Ignore ? ": Error set to Ignore" : ""));
                }
            }
            else 
            {
                logger.LogTrace("SAML SSO response validation successful");

                // IsError can be false while errors marked Ignore are still present. Those are
                // reported as warnings naming the validator type that raised them.
                var ignoredErrors = result.Errors.Where(x => x.Ignore).ToList();
                if (ignoredErrors.Any())
                {
                    logger.LogWarning("SAML SSO response validation errors overridden");
                    ignoredErrors.ForEach(x => logger.LogWarning(x.Error + " from " + x.Validator.FullName + " ignored"));
                }
            }

            if (result.IsError)
            {
                // All recorded errors, ignored ones included, are joined into one string. For
                // example, errors A and B with descriptions dA and dB give A:dA, a newline, then
                // B:dB.
                var errors = string.Join("\n", result.Errors.Select(x => x.Error + ":" + x.ErrorDescription));
                return new SamlValidationResult(result.ValidatedMessage, errors);
            }

            return new SamlValidationResult(result.ValidatedMessage);
        }

        /// <summary>
        /// Virtual and internal, so a derived type can replace the list. The order here is the run
        /// order, starting with the destination and issue instant checks and ending with the
        /// response signature check.
        /// </summary>
        internal virtual List<ISamlMessageValidator> GetMessageValidators()
        {
            return new List<ISamlMessageValidator>
            {
                new NewSamlSpDestinationValidator(),
                new NewIssueInstantValidator(dateTimeService),
                new NewEncryptedAssertionValidator(samlDecryptionService),
                new NewAssertionValidator(dateTimeService, samlDecryptionService),
                new NewAssertionAuthStatementValidator(),
                new NewIdentityProviderValidator(),
                new NewSamlResponseSignatureValidator(signatureValidationService),

            };
        }

        #endregion
    }
}

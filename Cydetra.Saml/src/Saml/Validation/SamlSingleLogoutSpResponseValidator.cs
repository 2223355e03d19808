/*
 * Validates the logout response that an identity provider sends back after a logout started by
 * this service provider. It builds a shorter decorator chain than the request side, with no name
 * ID check and no logout request timing or user requirement. RequireSignedLogoutResponses decides
 * whether a signature must be present. The finished result is logged in the same pattern as the
 * request validator and returned unchanged.
 */
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Logging;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation.Validators;
using System;
using System.IO.Compression;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Cydetra.Saml.Validation
{
    public class SamlSingleLogoutSpResponseValidator : ISamlSingleLogoutSpResponseValidator
    {
        private readonly ISamlTimeComparer timeComparer;
        private readonly ISamlSignatureValidationService signatureValidationService;
        private readonly SamlSpOptions samlSpOptions;
        private readonly ISamlMessageDestinationValidator messageDestinationValidator;
        private readonly ILogger<ISamlSingleLogoutSpResponseValidator> logger;

        #region Constructor

        /// <summary>
        /// Every dependency is mandatory, and a null argument throws immediately.
        /// </summary>
        public SamlSingleLogoutSpResponseValidator(
            ISamlTimeComparer timeComparer,
            ISamlSignatureValidationService signatureValidationService,
            SamlSpOptions samlSpOptions,
            ISamlMessageDestinationValidator messageDestinationValidator,
            ILogger<ISamlSingleLogoutSpResponseValidator> logger)
        {
            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
            this.samlSpOptions = samlSpOptions ?? throw new ArgumentNullException(nameof(samlSpOptions));
            this.messageDestinationValidator = messageDestinationValidator ?? throw new ArgumentNullException(nameof(messageDestinationValidator));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// rootUrl and issuerUri must be non-blank here, and a blank value throws
        /// ArgumentNullException before any parsing starts.
        /// </summary>
        public async Task<SamlValidationResult> Validate(System.Collections.Specialized.NameValueCollection parameters,
            string bindingType,
            string rawUrl,
            string rootUrl,
            string issuerUri,
            IdentityProvider identityProvider,
            ClaimsPrincipal subject = null)
        {
            logger.LogDebug("Starting SAML SP-Initiated SLO response validation");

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
            if (String.IsNullOrWhiteSpace(rootUrl))
            {
                throw new ArgumentNullException(nameof(rootUrl));
            }
            if (String.IsNullOrWhiteSpace(issuerUri))
            {
                throw new ArgumentNullException(nameof(issuerUri));
            }

            // The chain is rebuilt for each call. The destination comparison is delegated to the
            // injected ISamlMessageDestinationValidator through SamlSpDestinationValidator.
            // IssueInstantValidator takes both the clock tolerance and MessageTrustLength from the
            // options.
            var result = await new SignatureValidator(
                samlSpOptions.RequireSignedLogoutResponses,
                signatureValidationService,
                new IdentityProviderValidator(
                    identityProvider,
                    new IssueInstantValidator(
                        timeComparer,
                        samlSpOptions.TimeComparisonTolerance,
                        samlSpOptions.MessageTrustLength,
                        new SamlSpDestinationValidator(
                            messageDestinationValidator,
                            new SamlLogoutResponseValidator(
                                new CoreParameterValidator(
                                    new SamlRequestValidator(parameters, 
                                        bindingType, 
                                        rawUrl, 
                                        issuerUri, 
                                        null)))))))
                .Validate();

            // The message is logged only when one was parsed, because ValidatedMessage may be null
            // for malformed input.
            if (samlSpOptions.LogSamlMessages && result.ValidatedMessage != null)
            {
                logger.LogDebug("Received SAML response:" + "\n" + result.ValidatedMessage.DecodedRawSamlMessage);
            }

            if (result.IsError)
            {
                // The error is logged with a summary of the parsed message. Extra debug details
                // appear only at debug level and only when they are non-blank.
                var validatedSamlMessageLog = new ValidatedSamlMessageLog(result.ValidatedMessage);
                logger.LogError($"{result.ErrorDescription}\n{validatedSamlMessageLog}");
                if (!string.IsNullOrWhiteSpace(result.DebugDetails))
                {
                    logger.LogDebug($"{result.DebugDetails}");
                }
            }
            else
            {
                logger.LogTrace("SAML SP-Initiated SLO response validation successful");
            }
            // The result is returned exactly as the chain produced it, and logging never alters
            // it.
            return result;
        }

        #endregion

    }
}

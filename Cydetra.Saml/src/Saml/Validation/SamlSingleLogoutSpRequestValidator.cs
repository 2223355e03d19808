/*
 * Validates an incoming SAML logout request on the service provider side by building a chain of
 * decorator validators around the raw request parameters and awaiting the outermost one. Each
 * decorator wraps the next, from request parsing at the centre out to signature checking at the
 * edge. The options object supplies the switches each layer needs, such as whether signatures or
 * an authenticated user are required and the clock tolerance. After the chain returns, the method
 * logs the decoded message when message logging is on, logs any error with a summary of the parsed
 * message, and returns the result unchanged.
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
using System.Xml.Schema;

namespace Cydetra.Saml.Validation
{
    public class SamlSingleLogoutSpRequestValidator : ISamlSingleLogoutSpRequestValidator
    {
        private readonly ISamlTimeComparer timeComparer;
        private readonly ISamlSignatureValidationService signatureValidationService;
        private readonly SamlSpOptions samlOptions;
        private readonly ILogger<ISamlSingleLogoutSpRequestValidator> logger;
        private readonly ISamlNameIdService nameIdService;
        private readonly ISamlEndpointService endpointService;
        private readonly ISamlMessageDestinationValidator messageDestinationValidator;
        #region Constructor

        /// <summary>
        /// All seven dependencies are required, and a null one throws ArgumentNullException at
        /// construction rather than failing later inside the chain.
        /// </summary>
        public SamlSingleLogoutSpRequestValidator(ISamlTimeComparer timeComparer,
            ISamlSignatureValidationService signatureValidationService,
            ISamlNameIdService nameIdService,
            ISamlEndpointService endpointService,
            ISamlMessageDestinationValidator messageDestinationValidator,
            SamlSpOptions samlOptions,
            ILogger<ISamlSingleLogoutSpRequestValidator> logger)
        {
            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
            this.samlOptions = samlOptions ?? throw new ArgumentNullException(nameof(samlOptions));
            this.nameIdService = nameIdService ?? throw new ArgumentNullException(nameof(nameIdService));
            this.endpointService = endpointService ?? throw new ArgumentNullException(nameof(endpointService));
            this.messageDestinationValidator = messageDestinationValidator ?? throw new ArgumentNullException(nameof(messageDestinationValidator));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// rootUrl, issuerUri and subject are not checked here and go straight to the innermost
        /// SamlRequestValidator; subject defaults to null when no signed-in user is supplied.
        /// Missing required arguments throw, while problems with the message itself come back as an
        /// error result.
        /// </summary>
        public async Task<SamlValidationResult> Validate(System.Collections.Specialized.NameValueCollection parameters,
            string bindingType,
            string rawUrl,
            string rootUrl,
            string issuerUri,
            IdentityProvider identityProvider,
            ClaimsPrincipal subject = null)
        {
            logger.LogDebug("Starting SAML IdP-Initiated SLO request validation");

            // A blank or whitespace binding type or raw URL is rejected with ArgumentNullException
            // even when the value is an empty string rather than null.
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
            if (identityProvider == null)
            {
                throw new ArgumentNullException(nameof(identityProvider));
            }

            // A new chain is built on every call, so no validator state carries over between
            // requests. When a decorator awaits its inner validator first and stops on error, as
            // AssertionAuthStatementValidator does, the checks run from SamlRequestValidator
            // outward, and SignatureValidator runs last.
            var result = await new SignatureValidator(
                samlOptions.RequireSignedLogoutRequests,
                signatureValidationService,
                new SamlSpNameIdValidator(
                    nameIdService,
                    samlOptions,
                    new IdentityProviderValidator(
                        identityProvider,
                        endpointService,
                        new IssueInstantValidator(
                            timeComparer,
                            samlOptions.TimeComparisonTolerance,
                            samlOptions.MessageTrustLength,
                            new SamlSpDestinationValidator(
                                messageDestinationValidator,
                                new SamlLogoutRequestValidator(
                                    timeComparer,
                                    samlOptions.TimeComparisonTolerance,
                                    samlOptions.RequireAuthenticatedUserForLogoutRequests,
                                    new CoreParameterValidator(
                                        new SamlRequestValidator(
                                            parameters,
                                            bindingType,
                                            rawUrl,
                                            rootUrl,
                                            issuerUri,
                                            subject))))))))
                .Validate();

            // ValidatedMessage can be null when nothing could be parsed, so the raw message is
            // logged only once one was produced.
            if (samlOptions.LogSamlMessages && result.ValidatedMessage != null)
            {
                logger.LogDebug("Received SAML request:" + "\n" + result.ValidatedMessage.DecodedRawSamlMessage);
            }

            if (result.IsError)
            {
                // The error line pairs the description with a summary of the parsed message.
                // DebugDetails is written only at debug level and only when it is non-blank.
                var validatedSamlMessageLog = new ValidatedSamlMessageLog(result.ValidatedMessage);
                logger.LogError($"{result.ErrorDescription}\n{validatedSamlMessageLog}");
                if (!string.IsNullOrWhiteSpace(result.DebugDetails))
                {
                    logger.LogDebug($"{result.DebugDetails}");
                }
            }
            else
            {
                logger.LogTrace("SAML IdP-Initiated SLO request validation successful");
            }
            return result;
        }

        #endregion

    }
}

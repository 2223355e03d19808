/*
 * Validates a SAML 2 authentication response that this application, acting as a service provider,
 * receives from an identity provider, including its assertions. On each call it builds a nested
 * chain. SignatureValidator is outermost, followed by IdentityProviderValidator,
 * AssertionValidator, EncryptedAssertionValidator, which uses the decryption service,
 * IssueInstantValidator, Saml2AuthenticationResponseValidator and CoreParameterValidator.
 * SamlRequestValidator is innermost with the raw input. The service-provider options feed the
 * assertion, decryption, time and response checks. The result is logged and returned.
 */
using System;
using System.Collections.Specialized;
using System.Security.Claims;
using System.Threading.Tasks;
using IdentityServer4.Configuration;
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Logging.Models;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Saml.Validation.Interfaces;
using IdentityServer4.Saml.Validation.Models;
using Microsoft.AspNetCore.Http;
using IdentityServer4.Saml.Validation.Validators;
using Microsoft.Extensions.Logging;

namespace IdentityServer4.Saml.Validation
{
    public class Saml2SingleSignOnResponseValidator : ISaml2SingleSignOnResponseValidator
    {
        private readonly ISamlTimeComparer timeComparer;
        private readonly ISamlSignatureValidationService signatureValidationService;
        private readonly ISamlDecryptionService samlDecryptionService;
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly SamlSpOptions samlOptions;
        private readonly ILogger<ISaml2SingleSignOnResponseValidator> logger;

        public Saml2SingleSignOnResponseValidator(ISamlTimeComparer timeComparer,
            ISamlSignatureValidationService signatureValidationService,
            ISamlDecryptionService samlDecryptionService,
            IHttpContextAccessor httpContextAccessor,
            SamlSpOptions samlOptions,
            ILogger<ISaml2SingleSignOnResponseValidator> logger)
        {
            // Every dependency is required; the constructor throws on the first null.
            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.signatureValidationService = signatureValidationService ??
                                              throw new ArgumentNullException(nameof(signatureValidationService));
            this.httpContextAccessor =
                httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            this.samlDecryptionService =
                samlDecryptionService ?? throw new ArgumentNullException(nameof(samlDecryptionService));
            this.samlOptions = samlOptions ?? throw new ArgumentNullException(nameof(samlOptions));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<SamlValidationResult> ValidateAsync(NameValueCollection parameters, string bindingType,
            string rawUrl, string entityId, IdentityProvider identityProvider, ClaimsPrincipal subject = null)
        {
            logger.LogDebug("Starting SAML 2 SSO response validation");
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (string.IsNullOrWhiteSpace(bindingType))
            {
                throw new ArgumentNullException(nameof(bindingType));
            }

            if (string.IsNullOrWhiteSpace(rawUrl))
            {
                throw new ArgumentNullException(nameof(rawUrl));
            }

            // A blank entityId raises ArgumentException, while the other blank-string checks raise
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(entityId))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(entityId));
            }

            // Here the identity provider is mandatory, because IdentityProviderValidator needs it
            // to check the response against that provider.
            if (identityProvider == null)
            {
                throw new ArgumentNullException(nameof(identityProvider));
            }

            // The signature requirement is fixed at true rather than read from options. entityId
            // is passed to SamlRequestValidator together with a new default IdentityServerOptions.
            // Issue-instant checks use ResponseTrustLength.
            var result = await new SignatureValidator(true, signatureValidationService,
                new IdentityProviderValidator(identityProvider,
                    new AssertionValidator(timeComparer, samlOptions,
                        new EncryptedAssertionValidator(samlDecryptionService, samlOptions,
                            new IssueInstantValidator(timeComparer, samlOptions.TimeComparisonTolerance,
                                samlOptions.ResponseTrustLength,
                                new Saml2AuthenticationResponseValidator(httpContextAccessor, samlOptions,
                                    new CoreParameterValidator(
                                        new SamlRequestValidator(parameters, bindingType, rawUrl,
                                            new IdentityServerOptions(), entityId, subject)))))))).Validate();
            // Errors are logged with a dump of the validated message, and the result is returned
            // whether it succeeded or not.
            if (result.IsError)
            {
                var samlLog = new ValidatedSamlRequestLog(result.ValidatedMessage);
                logger.LogError($"{result.ErrorDescription}\n{samlLog}");
            }
            else
            {
                logger.LogTrace("SAML 2 SSO response validation successful");
            }

            return result;
        }
    }
}

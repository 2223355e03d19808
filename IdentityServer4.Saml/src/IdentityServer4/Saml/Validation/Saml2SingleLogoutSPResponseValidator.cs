/*
 * Validates a SAML 2 single logout response that this application, acting as a service provider,
 * receives from an external identity provider. After argument checks, it builds a nested validator
 * chain on every call. SignatureValidator is outermost, followed by IdentityProviderValidator for
 * the supplied provider, IssueInstantValidator, Saml2LogoutResponseValidator and
 * CoreParameterValidator, with SamlRequestValidator innermost holding the raw input. The
 * service-provider options supply the signing requirement, clock tolerance and response trust
 * length. The HTTP context accessor goes only to the logout response check.
 */
using System;
using System.Collections.Specialized;
using System.Security.Claims;
using System.Threading.Tasks;
using IdentityServer4.Saml.Stores.Interfaces;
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
    public class Saml2SingleLogoutSPResponseValidator : ISaml2SingleLogoutSPResponseValidator
    {
        private readonly ISamlTimeComparer timeComparer;
        private readonly ISamlSignatureValidationService signatureValidationService;
        private readonly SamlSpOptions samlSpOptions;
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly ILogger<ISaml2SingleLogoutSPResponseValidator> logger;

        public Saml2SingleLogoutSPResponseValidator(ISamlTimeComparer timeComparer,
            ISamlSignatureValidationService signatureValidationService,
            SamlSpOptions samlSpOptions,
            IHttpContextAccessor httpContextAccessor,
            ILogger<ISaml2SingleLogoutSPResponseValidator> logger)
        {
            // Every dependency is required, and a null fails construction immediately.
            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.signatureValidationService = signatureValidationService ??
                                              throw new ArgumentNullException(nameof(signatureValidationService));
            this.samlSpOptions = samlSpOptions ?? throw new ArgumentNullException(nameof(samlSpOptions));
            this.httpContextAccessor =
                httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Unlike the identity-provider request validators, this one requires baseUrl and
        /// issuerUri. identityProvider is not checked and is handed to the chain as given.
        /// </summary>
        public async Task<SamlValidationResult> ValidateAsync(NameValueCollection parameters, string bindingType,
            string rawUrl, string baseUrl, string issuerUri, IdentityProvider identityProvider,
            ClaimsPrincipal subject = null)
        {
            logger.LogDebug("Starting SAML 2 Service Provider SLO response validation");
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

            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                throw new ArgumentNullException(nameof(baseUrl));
            }

            if (string.IsNullOrWhiteSpace(issuerUri))
            {
                throw new ArgumentNullException(nameof(issuerUri));
            }

            // RequireSignedSingleLogoutResponses decides whether a signature must be present. This
            // class holds no IdentityServerOptions, so a new default instance goes to
            // SamlRequestValidator. Issue-instant checks use ResponseTrustLength rather than a
            // request trust length.
            var result = await new SignatureValidator(samlSpOptions.RequireSignedSingleLogoutResponses,
                signatureValidationService,
                new IdentityProviderValidator(identityProvider,
                    new IssueInstantValidator(timeComparer, samlSpOptions.TimeComparisonTolerance,
                        samlSpOptions.ResponseTrustLength,
                        new Saml2LogoutResponseValidator(samlSpOptions, httpContextAccessor,
                            new CoreParameterValidator(
                                new SamlRequestValidator(parameters, bindingType, rawUrl, new IdentityServerOptions(),
                                    baseUrl, issuerUri, subject)))))).Validate();
            // Errors are logged with a dump of the validated message. Success is logged only at
            // trace level, and the result is always returned.
            if (result.IsError)
            {
                var samlLog = new ValidatedSamlRequestLog(result.ValidatedMessage);
                logger.LogError($"{result.ErrorDescription}\n{samlLog}");
            }
            else
            {
                logger.LogTrace("SAML 2 ServiceProvider SLO response validation successful");
            }

            return result;
        }
    }
}

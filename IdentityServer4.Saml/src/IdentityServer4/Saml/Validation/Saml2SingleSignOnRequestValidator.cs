/*
 * Validates an incoming SAML 2 authentication request at the identity provider. It uses the same
 * pattern as the logout request validator, but Saml2AuthenticationRequestValidator replaces the
 * logout check inside the chain. A new chain is built per call. SignatureValidator is outermost,
 * followed by ServiceProviderValidator, which looks up the sender through the client and service
 * provider stores, then IssueInstantValidator, the authentication request check and
 * CoreParameterValidator. SamlRequestValidator is innermost with the raw parameters. The outcome
 * is logged and returned unchanged.
 */
using System;
using System.Collections.Specialized;
using System.Security.Claims;
using System.Threading.Tasks;
using IdentityServer4.Saml.Stores.Interfaces;
using IdentityServer4.Configuration;
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Logging.Models;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Saml.Validation.Interfaces;
using IdentityServer4.Saml.Validation.Models;
using IdentityServer4.Stores;
using Microsoft.AspNetCore.Http;
using IdentityServer4.Saml.Validation.Validators;
using Microsoft.Extensions.Logging;

namespace IdentityServer4.Saml.Validation
{
    public class Saml2SingleSignOnRequestValidator : ISaml2SingleSignOnRequestValidator
    {
        private readonly IClientStore clientStore;
        private readonly IServiceProviderStore serviceProviderStore;
        private readonly ISamlTimeComparer timeComparer;
        private readonly ISamlSignatureValidationService signatureValidationService;
        private readonly SamlIdpOptions samlOptions;
        private readonly IdentityServerOptions options;
        private readonly ILogger<Saml2SingleSignOnRequestValidator> logger;

        public Saml2SingleSignOnRequestValidator(IClientStore clientStore,
            IServiceProviderStore serviceProviderStore,
            ISamlTimeComparer timeComparer,
            ISamlSignatureValidationService signatureValidationService,
            IdentityServerOptions options,
            SamlIdpOptions samlOptions,
            ILogger<Saml2SingleSignOnRequestValidator> logger)
        {
            // Every dependency is required, and the first null one raises ArgumentNullException.
            this.clientStore = clientStore ?? throw new ArgumentNullException(nameof(clientStore));
            this.serviceProviderStore =
                serviceProviderStore ?? throw new ArgumentNullException(nameof(serviceProviderStore));
            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.signatureValidationService = signatureValidationService ??
                                              throw new ArgumentNullException(nameof(signatureValidationService));
            this.options = options ?? throw new ArgumentNullException(nameof(options));
            this.samlOptions = samlOptions ?? throw new ArgumentNullException(nameof(samlOptions));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<SamlValidationResult> ValidateAsync(NameValueCollection parameters, string bindingType,
            string rawUrl, string baseUrl, string issuerUri, ClaimsPrincipal subject = null)
        {
            logger.LogDebug("Starting SAML 2 SSO request validation");
            // Only parameters, bindingType and rawUrl are mandatory. A blank string raises
            // ArgumentNullException, while baseUrl, issuerUri and subject pass through even when
            // null.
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

            // WantAuthenticationRequestsSigned decides whether an unsigned request is rejected.
            // Issue-instant checks use TimeComparisonTolerance and RequestTrustLength, and the
            // injected IdentityServerOptions reach SamlRequestValidator.
            var result = await new SignatureValidator(samlOptions.WantAuthenticationRequestsSigned,
                signatureValidationService,
                new ServiceProviderValidator(clientStore, serviceProviderStore, samlOptions,
                    new IssueInstantValidator(timeComparer, samlOptions.TimeComparisonTolerance,
                        samlOptions.RequestTrustLength,
                        new Saml2AuthenticationRequestValidator(
                            new CoreParameterValidator(
                                new SamlRequestValidator(parameters, bindingType, rawUrl, options, baseUrl, issuerUri,
                                    subject)))))).Validate();

            // Errors are logged with a dump of the validated message, and the result is returned
            // either way for the caller to act on.
            if (result.IsError)
            {
                var samlLog = new ValidatedSamlRequestLog(result.ValidatedMessage);
                logger.LogError($"{result.ErrorDescription}\n{samlLog}");
            }
            else
            {
                logger.LogTrace("SAML 2 SSO request validation successful");
            }

            return result;
        }
    }
}

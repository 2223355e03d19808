/*
 * Validates an incoming SAML 2 single logout request at the identity provider. On each call it
 * builds a nested chain of validators and runs the outermost one. Each validator wraps the next.
 * SignatureValidator is outermost, followed by ServiceProviderValidator, IssueInstantValidator,
 * Saml2LogoutRequestValidator and CoreParameterValidator. SamlRequestValidator is innermost and
 * holds the raw parameters. The injected stores, time comparer, signature service and options are
 * kept only to feed that chain. The result is logged and returned unchanged.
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
    public class Saml2SingleLogoutRequestValidator : ISaml2SingleLogoutRequestValidator
    {
        private readonly IClientStore clientStore;
        private readonly IServiceProviderStore serviceProviderStore;
        private readonly ISamlTimeComparer timeComparer;
        private readonly ISamlSignatureValidationService signatureValidationService;
        private readonly SamlIdpOptions samlOptions;
        private readonly IdentityServerOptions options;
        private readonly ILogger<Saml2SingleLogoutRequestValidator> logger;

        public Saml2SingleLogoutRequestValidator(IClientStore clientStore,
            IServiceProviderStore serviceProviderStore,
            ISamlTimeComparer timeComparer,
            ISamlSignatureValidationService signatureValidationService,
            IdentityServerOptions options,
            SamlIdpOptions samlOptions,
            ILogger<Saml2SingleLogoutRequestValidator> logger)
        {
            // Every dependency is required, and the constructor fails immediately on the first
            // null.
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
            logger.LogDebug("Starting SAML 2 SLO request validation");
            // Only parameters, bindingType and rawUrl are checked here; baseUrl, issuerUri and
            // subject reach the chain as given, even when null. Whitespace-only strings also raise
            // ArgumentNullException.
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

            // A new chain is built for each call, so no validation state carries over between
            // requests. WantAuthenticationRequestsSigned controls signature enforcement.
            // Issue-instant checks use TimeComparisonTolerance and RequestTrustLength, and the
            // logout-specific rules live in Saml2LogoutRequestValidator.
            var result = await new SignatureValidator(samlOptions.WantAuthenticationRequestsSigned,
                signatureValidationService,
                new ServiceProviderValidator(clientStore, serviceProviderStore, samlOptions,
                    new IssueInstantValidator(timeComparer, samlOptions.TimeComparisonTolerance,
                        samlOptions.RequestTrustLength,
                        new Saml2LogoutRequestValidator(timeComparer, samlOptions.TimeComparisonTolerance,
                            new CoreParameterValidator(
                                new SamlRequestValidator(parameters, bindingType, rawUrl, options, baseUrl, issuerUri,
                                    subject)))))).Validate();
            // Failures are logged at error level together with a dump of the validated message.
            // The result is returned either way, so the caller decides how to respond to an error.
            if (result.IsError)
            {
                var samlLog = new ValidatedSamlRequestLog(result.ValidatedMessage);
                logger.LogError($"{result.ErrorDescription}\n{samlLog}");
            }
            else
            {
                logger.LogTrace("SAML 2 SLO request validation successful");
            }

            return result;
        }
    }
}

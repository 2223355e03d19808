/*
 * Entry point for validating SAML 2 single logout responses at the identity provider. It requires
 * parameters to be non-null, and binding type, raw URL, base URL and issuer URI to be non-blank.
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
    public class Saml2SingleLogoutResponseValidator : ISaml2SingleLogoutIdPResponseValidator
    {
        private readonly ILogger<ISaml2SingleLogoutIdPResponseValidator> logger;

        /// <summary>
        /// Only a logger is injected, and it is required.
        /// </summary>
        public Saml2SingleLogoutResponseValidator(ILogger<ISaml2SingleLogoutIdPResponseValidator> logger)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public Task<SamlValidationResult> ValidateAsync(NameValueCollection parameters, string bindingType, string rawUrl,
            string baseUrl, string issuerUri, ClaimsPrincipal subject = null)
        {
            // The arguments are checked in a fixed order, so when several are missing, the
            // exception names the first one: parameters, then bindingType, rawUrl, baseUrl and
            // issuerUri. A whitespace-only string raises ArgumentNullException too, not
            // ArgumentException.
            logger.LogDebug("Starting SAML 2 SLO response validation");
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            if (string.IsNullOrWhiteSpace(bindingType)) throw new ArgumentNullException(nameof(bindingType));
            if (string.IsNullOrWhiteSpace(rawUrl)) throw new ArgumentNullException(nameof(rawUrl));
            if (string.IsNullOrWhiteSpace(baseUrl)) throw new ArgumentNullException(nameof(baseUrl));
            if (string.IsNullOrWhiteSpace(issuerUri)) throw new ArgumentNullException(nameof(issuerUri));

            throw new NotImplementedException();
        }
    }
}

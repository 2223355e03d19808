/*
 * Starts the validation chain without checking anything: it packages the raw parameters, binding
 * type, URL, options, issuer URI, optional base URL and subject into a new ValidatedSamlMessage
 * inside a successful result. Decorators wrapping it then parse and judge that message.
 */
using System;
using System.Collections.Specialized;
using System.Security.Claims;
using System.Threading.Tasks;
using IdentityServer4.Configuration;
using IdentityServer4.Saml.Validation.Interfaces;
using IdentityServer4.Saml.Validation.Models;

namespace IdentityServer4.Saml.Validation.Validators
{
    internal class SamlRequestValidator : IValidator
    {
        private readonly NameValueCollection parameters;
        private readonly string bindingType;
        private readonly string rawUrl;
        private readonly IdentityServerOptions options;
        /// <summary>
        /// Stays null when the overload without a base URL is used; ServiceProviderValidator reads
        /// BaseUrl with the null-forgiving operator when it builds the expected destination
        /// endpoint.
        /// </summary>
        private readonly string? baseUrl;
        private readonly string issuerUri;
        private readonly ClaimsPrincipal subject;

        public SamlRequestValidator(
            NameValueCollection parameters,
            string bindingType,
            string rawUrl,
            IdentityServerOptions options,
            string issuerUri,
            ClaimsPrincipal subject = null)
        {
            // Every argument except subject is required; subject may be left null.
            this.parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
            this.bindingType = bindingType ?? throw new ArgumentNullException(nameof(bindingType));
            this.rawUrl = rawUrl ?? throw new ArgumentNullException(nameof(rawUrl));
            this.options = options ?? throw new ArgumentNullException(nameof(options));
            this.issuerUri = issuerUri ?? throw new ArgumentNullException(nameof(issuerUri));
            this.subject = subject;
        }
        public SamlRequestValidator(
            NameValueCollection parameters,
            string bindingType,
            string rawUrl,
            IdentityServerOptions options,
            string baseUrl,
            string issuerUri,
            ClaimsPrincipal subject = null)
        {
            this.parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
            this.bindingType = bindingType ?? throw new ArgumentNullException(nameof(bindingType));
            this.rawUrl = rawUrl ?? throw new ArgumentNullException(nameof(rawUrl));
            this.options = options ?? throw new ArgumentNullException(nameof(options));
            // Unlike the first overload, this one rejects a null base URL, so messages built
            // through it carry a base URL into the destination check.
            this.baseUrl = baseUrl ?? throw new ArgumentNullException(nameof(baseUrl));
            this.issuerUri = issuerUri ?? throw new ArgumentNullException(nameof(issuerUri));
            this.subject = subject;
        }

        public Task<SamlValidationResult> Validate()
        {
            // Each call builds a fresh message and always reports success, so validity is decided
            // entirely by the outer decorators.
            return Task.FromResult(new SamlValidationResult(new ValidatedSamlMessage()
            {
                Raw = parameters,
                BindingType = bindingType,
                Options = options,
                RawUrl = rawUrl,
                EntityId = issuerUri,
                BaseUrl = baseUrl,
                Subject = subject
            }));
        }
    }
}

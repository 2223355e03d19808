using System;
using System.Collections.Specialized;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Cydetra.Saml.Validation.Validators
{
    /// <summary>
    /// A validator that creates a SamlValidationResult from the raw input parameters
    /// </summary>
    internal class SamlRequestValidator : IValidator
    {
        /// <summary>
        /// The received request parameters
        /// </summary>
        private readonly NameValueCollection parameters;

        /// <summary>
        /// The type of SAML binding that resulted in the SAML request
        /// </summary>
        private readonly string bindingType;

        /// <summary>
        /// The URL of the request that triggered the SAML request
        /// </summary>
        private readonly string rawUrl;

        /// <summary>
        /// The root URL of the application
        /// </summary>
        private readonly string rootUrl;

        /// <summary>
        /// The id of the identity provider that made the SAML request
        /// </summary>
        private readonly string issuerUri;

        /// <summary>
        /// An optional subject found during the HTTP request
        /// </summary>
        private readonly ClaimsPrincipal subject;

        /// <summary>
        /// Construct a SamlRequestValidator
        /// </summary>
        /// <param name="parameters">The received request parameters</param>
        /// <param name="bindingType">The type of SAML binding that resulted in the SAML request</param>
        /// <param name="rawUrl">The URL of the request that triggered the SAML request</param>
        /// <param name="rootUrl">The root URL of the application</param>
        /// <param name="issuerUri">The id of the identity provider that made the SAML request</param>
        /// <param name="subject">An optional subject found during the HTTP request</param>
        public SamlRequestValidator(NameValueCollection parameters, string bindingType, string rawUrl, string rootUrl,
            string issuerUri, ClaimsPrincipal? subject = null) : this(parameters, bindingType, rawUrl, issuerUri,
            subject)
        {
            // The chained constructor runs first, so rootUrl is assigned last and is the only
            // value this overload adds.
            this.rootUrl = rootUrl ?? throw new ArgumentNullException(nameof(rootUrl));
        }

        /// <summary>
        /// Construct a SamlRequestValidator
        /// </summary>
        /// <param name="parameters">The received request parameters</param>
        /// <param name="bindingType">The type of SAML binding that resulted in the SAML request</param>
        /// <param name="rawUrl">The URL of the request that triggered the SAML request</param>
        /// <param name="issuerUri">The id of the identity provider that made the SAML request</param>
        /// <param name="subject">An optional subject found during the HTTP request</param>
        public SamlRequestValidator(NameValueCollection parameters, string bindingType, string rawUrl, string issuerUri,
            ClaimsPrincipal? subject = null)
        {
            this.parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
            this.bindingType = bindingType ?? throw new ArgumentNullException(nameof(bindingType));
            this.rawUrl = rawUrl ?? throw new ArgumentNullException(nameof(rawUrl));
            this.issuerUri = issuerUri ?? throw new ArgumentNullException(nameof(issuerUri));
            // A null subject is stored as is, so ValidatedSamlMessage.Subject can be null even
            // though the field type is not nullable.
            this.subject = subject!;
        }

        /// <inheritdoc />
        public Task<SamlValidationResult> Validate()
        {
            // This is the innermost validator and never fails; it only copies the request inputs
            // into a new message for the decorators to check.
            return Task.FromResult(new SamlValidationResult(new ValidatedSamlMessage
            {
                Raw = parameters,
                BindingType = bindingType,
                RawUrl = rawUrl,
                EntityId = issuerUri,
                RootUrl = rootUrl,
                Subject = subject
            }));
        }
    }
}

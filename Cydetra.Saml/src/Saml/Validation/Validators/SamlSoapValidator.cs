using System;
using System.Threading.Tasks;

namespace Cydetra.Saml.Validation.Validators
{
    /// <summary>
    /// A validator that creates a SamlValidationResult from a XML string sent via SOAP
    /// </summary>
    internal class SamlSoapValidator : IValidator
    {
        /// <summary>
        /// The SAML xml received via a SOAP request
        /// </summary>
        private readonly string soapXml;

        /// <summary>
        /// The root URL of the application
        /// </summary>
        private readonly string rootUrl;

        /// <summary>
        /// Construct a SamlSoapValidator
        /// </summary>
        /// <param name="soapXml">The SAML xml received via a SOAP request</param>
        /// <param name="rootUrl">The root URL of the application</param>
        public SamlSoapValidator(string soapXml, string rootUrl): this(soapXml)
        {
            // Unlike the other constructor arguments, a blank root URL is rejected here as well as
            // null, and both cases throw ArgumentNullException.
            if (string.IsNullOrWhiteSpace(rootUrl))
                throw new ArgumentNullException(nameof(rootUrl));
            this.rootUrl = rootUrl;
        }

        /// <summary>
        /// Construct a SamlSoapValidator
        /// </summary>
        /// <param name="soapXml">The SAML xml received via a SOAP request</param>
        public SamlSoapValidator(string soapXml)
        {
            if (string.IsNullOrWhiteSpace(soapXml))
                throw new ArgumentNullException(nameof(soapXml));

            this.soapXml = soapXml;
        }

        /// <inheritdoc />
        public Task<SamlValidationResult> Validate()
        {
            // SOAP input is always tagged with the artifact binding, which is what the artifact
            // validators require. When the single-argument constructor is used, RootUrl is null.
            return Task.FromResult(new SamlValidationResult(new ValidatedSamlMessage
            {
                RawSamlMessage = soapXml,
                BindingType = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact",
                RootUrl = rootUrl
            }));
        }
    }
}

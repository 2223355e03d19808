using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Cydetra.Saml.Configuration;

namespace Cydetra.Saml.Services
{
    /// <summary>
    /// Represents the common properties for both HTTP Redirect and Http Post requests.
    /// </summary>
    public abstract class BindingRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BindingRequest"/> class.
        /// </summary>
        protected BindingRequest()
        {
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        public XmlElement Message { get; set; }

        /// <summary>
        /// Gets or sets the message parameter name.
        /// </summary>
        public string MessageParameter { get; set; }

        /// <summary>
        /// Gets or sets the relay state.
        /// </summary>
        public string RelayState { get; set; }

        /// <summary>
        /// Gets a value indicating whether the message must be signed.
        /// </summary>
        public bool RequiresSigning => !string.IsNullOrWhiteSpace(SignatureAlgorithm) && SigningCertificate != null;

        /// <summary>
        /// Gets or sets the signature algorithm.
        /// </summary>
        public string SignatureAlgorithm { get; set; }

        /// <summary>
        /// Gets or sets the certificate to be used for signing.
        /// </summary>
        public X509Certificate2 SigningCertificate { get; set; }

        /// <summary>
        /// Gets or sets signing options
        /// </summary>
        public SigningOptions SigningOptions { get; set; }
    }
}

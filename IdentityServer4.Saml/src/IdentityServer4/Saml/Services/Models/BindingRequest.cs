using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace IdentityServer4.Saml.Services.Models
{
    /// <summary>
    /// Base SAML Binding request model
    /// </summary>
    public abstract class BindingRequest
    {
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public XmlElement Message { get; set; }

        /// <summary>
        /// Gets or sets the message parameter.
        /// </summary>
        /// <value>
        /// The message parameter.
        /// </value>
        public string MessageParameter { get; set; }

        /// <summary>
        /// Gets or sets the relay state.
        /// </summary>
        /// <value>
        /// The relay state.
        /// </value>
        public string RelayState { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="PostBindingRequest"/> requires signing.
        /// </summary>
        /// <value>
        ///   <c>true</c> if requires signing; otherwise, <c>false</c>.
        /// </value>
        public bool RequiresSigning => !string.IsNullOrWhiteSpace(SignatureAlgorithm) && SigningCertificate != null;

        /// <summary>
        /// Gets or sets the signature algorithm.
        /// </summary>
        /// <value>
        /// The signature algorithm.
        /// </value>
        public string SignatureAlgorithm { get; set; }

        /// <summary>
        /// Gets or sets the signing certificate.
        /// </summary>
        /// <value>
        /// The signing certificate.
        /// </value>
        public X509Certificate2 SigningCertificate { get; set; }
    }
}

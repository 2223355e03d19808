/*
 * Signs outgoing messages with a certificate. Redirect binding returns a signature string over the
 * query string, while POST binding returns the signed XML element.
 */
using IdentityServer4.Saml.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml;

namespace IdentityServer4.Saml.Services.Interfaces
{
    public interface ISamlSigningService
    {
        /// <summary>
        /// The options parameter is optional and defaults to null.
        /// </summary>
        Task<string> CreateRedirectBindingSignature(
            string queryString,
            X509Certificate2 signingCertificate,
            SigningOptions options = null);

        Task<XmlElement> CreatePostBindingSignature(
            XmlElement samlMessage,
            X509Certificate2 signingCertificate,
            SigningOptions options = null);
    }
}

/*
 * Checks signatures on incoming messages against a set of candidate signing certificates. Redirect
 * binding signs the query data separately, while POST binding embeds an XML signature in the
 * element.
 */
using IdentityServer4.Saml.Services.Models;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml;

namespace IdentityServer4.Saml.Services.Interfaces
{
    public interface ISamlSignatureValidationService
    {
        /// <summary>
        /// Takes the signed query text, the signature and its algorithm identifier as separate
        /// strings, as they arrive in a redirect URL.
        /// </summary>
        Task<SignatureValidationResult> ValidateRedirectBindingSignature(
            string signedData,
            string signature,
            string signatureAlgorithm,
            IReadOnlyCollection<X509Certificate2> signingCertificates);

        Task<SignatureValidationResult> ValidateXmlSignature(
            XmlElement signedElement,
            IReadOnlyCollection<X509Certificate2> signingCertificates);
    }
}

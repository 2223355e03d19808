using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace Cydetra.Saml.Services;

public interface ISamlSignatureValidationService
{
    /// <summary>
    /// Redirect signatures cover query-string data, not XML, so they are checked apart from XML
    /// signatures.
    /// </summary>
    Task<SignatureValidationResult> ValidateRedirectBindingSignature(string signedData, string signature, string signatureAlgorithm, IReadOnlyCollection<X509Certificate2> signingCertificates);

    Task<SignatureValidationResult> ValidateXmlSignature(XmlElement signedElement, IReadOnlyCollection<X509Certificate2> signingCertificates);
}

using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Cydetra.Saml.Configuration;

namespace Cydetra.Saml.Services;

public interface ISamlSigningService
{
    /// <summary>
    /// The redirect binding signs the query string; other bindings embed an XML signature.
    /// </summary>
    Task<string> CreateRedirectBindingSignature(string queryString, X509Certificate2 signingCertificate, SigningOptions options);

    Task<XmlElement> CreateXmlSignature(XmlElement samlMessage, X509Certificate2 signingCertificate, SigningOptions options);
}

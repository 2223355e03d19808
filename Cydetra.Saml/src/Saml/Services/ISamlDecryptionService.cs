using System.Security.Cryptography;
using System.Xml;

namespace Cydetra.Saml.Services;

public interface ISamlDecryptionService
{
    /// <summary>
    /// Decrypts an XML encrypted element (an EncryptedAssertion or EncryptedID) with the private
    /// key and returns the plain element.
    /// </summary>
    Task<XmlElement> DecryptXml(XmlElement encryptedElement, RSA privateKey);
}

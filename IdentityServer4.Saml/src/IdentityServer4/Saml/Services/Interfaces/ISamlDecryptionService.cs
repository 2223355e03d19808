/*
 * Decrypts an encrypted assertion element with the given certificate and returns the plain XML
 * element.
 */
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml;

namespace IdentityServer4.Saml.Services.Interfaces
{
    public interface ISamlDecryptionService
    {
        Task<XmlElement> DecryptAssertion(
            XmlElement encryptedAssertion,
            X509Certificate2 encryptionCertificate);
    }
}

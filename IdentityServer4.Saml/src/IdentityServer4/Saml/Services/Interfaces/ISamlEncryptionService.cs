/*
 * Encrypts a SAML XML element for the given certificate and returns the encrypted element.
 */
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml;

namespace IdentityServer4.Saml.Services.Interfaces
{
    public interface ISamlEncryptionService
    {
        Task<XmlElement> CreateEncryptedAssertion(
            XmlElement samlMessage,
            X509Certificate2 certificate);
    }
}

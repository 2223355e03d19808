using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Threading.Tasks;
using System.Xml;
using IdentityServer4.Saml.Services.Interfaces;

namespace IdentityServer4.Saml.Services
{
    /// <summary>
    /// An implementation of ISamlEncryptionService
    /// </summary>
    /// <seealso cref="IdentityServer4.Saml.Services.Interfaces.ISamlEncryptionService" />
    public class SamlEncryptionService : ISamlEncryptionService
    {
        /// <summary>
        /// Creates an encrypted assertion element.
        /// </summary>
        /// <param name="assertionElement">The assertion element.</param>
        /// <param name="certificate">The encryption certificate.</param>
        /// <returns></returns>
        public Task<XmlElement> CreateEncryptedAssertion(XmlElement assertionElement, X509Certificate2 certificate)
        {
            if (certificate == null) throw new ArgumentNullException(nameof(certificate));

            // Only AES-256-CBC content encryption with an RSA-wrapped key is produced.
            return Aes256Cbc(assertionElement, certificate);
        }

        private Task<XmlElement> Aes256Cbc(XmlElement assertionElement, X509Certificate2 certificate)
        {
            var encryptedKey = new EncryptedKey()
            {
                EncryptionMethod = new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p")
            };

            var encryptedXml = new EncryptedXml();

            byte[] encryptedBytes;
            using (var rm = new RijndaelManaged())
            {
                rm.KeySize = 256;
                // The random AES key is wrapped with the recipient's RSA public key using OAEP,
                // as the rsa-oaep-mgf1p method named above states. The true argument selects OAEP
                // instead of PKCS#1 v1.5.
                encryptedKey.CipherData = new CipherData(EncryptedXml.EncryptKey(rm.Key, (RSA)certificate.PublicKey.Key, true));
                // Passing false encrypts the whole element rather than only its content, which
                // matches the Element type set below.
                encryptedBytes = encryptedXml.EncryptData(assertionElement, rm, false);
            }

            var encryptedData = new EncryptedData
            {
                Type = "http://www.w3.org/2001/04/xmlenc#Element",
                EncryptionMethod = new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#aes256-cbc"),
                CipherData = { CipherValue = encryptedBytes },
                KeyInfo = new KeyInfo()
            };

            // The wrapped key travels inside KeyInfo so the recipient can unwrap it with its
            // private key.
            encryptedData.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKey));

            return Task.FromResult(encryptedData.GetXml());
        }
    }
}

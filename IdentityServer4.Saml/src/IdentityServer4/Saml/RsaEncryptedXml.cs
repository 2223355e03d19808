using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace IdentityServer4.Saml
{
    internal class RsaEncryptedXml : EncryptedXml
    {
        private readonly RSA privateKey;

        public RsaEncryptedXml(XmlDocument document, RSA privateKey)
            : base(document)
        {
            this.privateKey = privateKey;
        }

        /// <summary>
        /// Always decrypts with the key given at construction, with no key lookup.
        /// </summary>
        public override byte[] DecryptEncryptedKey(EncryptedKey encryptedKey)
        {
            return DecryptKey(encryptedKey.CipherData.CipherValue, privateKey, UsesOaep(encryptedKey));
        }

        /// <summary>
        /// OAEP is used only for XmlEncRSAOAEPUrl and xmlenc11#rsa-oaep; any other algorithm gets
        /// PKCS#1 v1.5.
        /// </summary>
        internal static bool UsesOaep(EncryptedKey encryptedKey)
        {
            return encryptedKey.EncryptionMethod.KeyAlgorithm == XmlEncRSAOAEPUrl
                || encryptedKey.EncryptionMethod.KeyAlgorithm == "http://www.w3.org/2009/xmlenc11#rsa-oaep";
        }
    }
}

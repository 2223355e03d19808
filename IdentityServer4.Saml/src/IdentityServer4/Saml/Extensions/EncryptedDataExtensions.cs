using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using IdentityServer4.Saml.Validation.Models;

namespace IdentityServer4.Saml.Extensions
{
    internal static class EncryptedDataExtensions
    {
        /// <summary>
        /// Decrypts with the certificate's private key, which unwraps the encrypted key in the
        /// data's KeyInfo; a failure becomes an error result.
        /// </summary>
        public static DecryptionResult Decrypt(this EncryptedData encryptedData, X509Certificate2 certificate)
        {
            if (encryptedData == null)
            {
                throw new ArgumentNullException(nameof(encryptedData));
            }

            // A null certificate takes the same error result as a certificate without an RSA
            // private key.
            var privateKey = certificate?.GetRSAPrivateKey();
            if (privateKey == null)
            {
                return DecryptionResult.Error("Decryption certificate has no RSA private key");
            }

            // Only a CryptographicException becomes an error result; any other exception reaches
            // the caller.
            try
            {
                // The element is imported into a new document of its own, and RsaEncryptedXml is
                // built over that document.
                var document = XmlExtensions.Create();
                document.AppendChild(document.ImportNode(encryptedData.GetXml(), true));
                var encryptedXml = new RsaEncryptedXml(document, privateKey);
                var key = encryptedXml.GetDecryptionKey(encryptedData, encryptedData.EncryptionMethod?.KeyAlgorithm);
                if (key == null)
                {
                    return DecryptionResult.Error("Unable to find the decryption key");
                }

                // The decrypted bytes are always read as UTF-8 text.
                return DecryptionResult.Success(Encoding.UTF8.GetString(encryptedXml.DecryptData(encryptedData, key)));
            }
            catch (CryptographicException e)
            {
                return DecryptionResult.Error(e.Message);
            }
        }
    }
}

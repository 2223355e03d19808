/*
 * Decrypts a SAML EncryptedAssertion with the RSA private key of a certificate and returns the
 * decrypted assertion element. DecryptAssertion checks its arguments. GetEncryptedData then turns
 * the element into an EncryptedData whose KeyInfo also holds every sibling EncryptedKey. The data
 * encryption algorithm URI picks one of two paths: the AES-CBC path hands rebuilt XML to
 * RsaEncryptedXml to decrypt, while the AES-GCM path unwraps the session key itself and decrypts
 * with BouncyCastle. All work is synchronous, and cryptographic failures are rethrown as
 * SamlEncryptedAssertionException.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using IdentityServer4.Saml.Exceptions;
using IdentityServer4.Saml.Extensions;
using IdentityServer4.Saml.TokenHandling;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace IdentityServer4.Saml.Services.Interfaces
{
    /// <inheritdoc />
    public class SamlDecryptionService : ISamlDecryptionService
    {
        /// <inheritdoc />
        public Task<XmlElement> DecryptAssertion(XmlElement encryptedAssertion, X509Certificate2 encryptionCertificate)
        {
            if (encryptedAssertion == null)
            {
                throw new ArgumentNullException(nameof(encryptedAssertion));
            }

            if (encryptionCertificate == null)
            {
                throw new ArgumentNullException(nameof(encryptionCertificate));
            }

            var encryptedData = GetEncryptedData(encryptedAssertion);

            // The URI read here is the EncryptedData's own EncryptionMethod, the symmetric content
            // algorithm, not the key transport algorithm of the EncryptedKey.
            switch (encryptedData.EncryptionMethod.KeyAlgorithm)
            {
                case "http://www.w3.org/2001/04/xmlenc#aes128-cbc":
                case "http://www.w3.org/2001/04/xmlenc#aes192-cbc":
                case "http://www.w3.org/2001/04/xmlenc#aes256-cbc":
                    // Task.FromResult only wraps the synchronously decrypted element to fit the
                    // asynchronous interface.
                    return Task.FromResult(DecryptAesCbc(encryptedData, encryptionCertificate));

                case "http://www.w3.org/2009/xmlenc11#aes128-gcm":
                case "http://www.w3.org/2009/xmlenc11#aes256-gcm":
                    return Task.FromResult(DecryptAesGcm(encryptedData, encryptionCertificate));
            }

            // Any other algorithm URI, for example an aes192-gcm one, ends here with an exception
            // naming the URI.
            throw new SamlEncryptedAssertionException("Unsupported encryption algorithm of '" + encryptedData.EncryptionMethod.KeyAlgorithm + "'");
        }

        /// <summary>
        /// Gets the encrypted data.
        /// </summary>
        /// <param name="encryptedAssertion">The encrypted assertion.</param>
        /// <returns></returns>
        /// <exception cref="SamlEncryptedAssertionException">
        /// Encrypted assertion element has incorrect name or namespace
        /// or
        /// Encrypted assertion is missing encrypted data element
        /// </exception>
        protected EncryptedData GetEncryptedData(XmlElement encryptedAssertion)
        {
            // Both the local name and the SAML assertion namespace must match; the namespace
            // prefix does not matter because LocalName is compared.
            if (encryptedAssertion.LocalName != "EncryptedAssertion" ||
                encryptedAssertion.NamespaceURI != "urn:oasis:names:tc:SAML:2.0:assertion")
            {
                throw new SamlEncryptedAssertionException("Encrypted assertion element has incorrect name or namespace");
            }

            // The two-argument indexer returns the first child element with that name and
            // namespace, so only the first EncryptedData is used.
            var encryptedDataElement = encryptedAssertion["EncryptedData", "http://www.w3.org/2001/04/xmlenc#"];
            if (encryptedDataElement == null)
            {
                throw new SamlEncryptedAssertionException("Encrypted assertion is missing encrypted data element");
            }

            var encryptedData = new EncryptedData();
            encryptedData.LoadXml(encryptedDataElement);

            // EncryptedKey elements placed beside EncryptedData, rather than inside its KeyInfo,
            // are attached as KeyInfo clauses so both decryption paths find the session key in one
            // place.
            foreach (var keyInfo in encryptedAssertion.ChildNodes)
            {
                if (keyInfo is XmlElement keyInfoElement
                    && keyInfoElement.LocalName == "EncryptedKey"
                    && keyInfoElement.NamespaceURI == "http://www.w3.org/2001/04/xmlenc#")
                {
                    var encryptedKey = new EncryptedKey();
                    encryptedKey.LoadXml(keyInfoElement);
                    encryptedData.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKey));
                }
            }

            return encryptedData;
        }

        /// <summary>
        /// Decrypts the aes CBC.
        /// </summary>
        /// <param name="encryptedData">The encrypted data.</param>
        /// <param name="encryptionCertificate">The encryption certificate.</param>
        /// <returns></returns>
        /// <exception cref="SamlEncryptedAssertionException"></exception>
        protected XmlElement DecryptAesCbc(EncryptedData encryptedData, X509Certificate2 encryptionCertificate)
        {
            // This document receives the EncryptedData and is decrypted in place; its root element
            // is what the method returns.
            var doc = XmlExtensions.Create();

            var serializer = new EncryptedDataSerializer();
            try
            {
                // EncryptedData is serialized and reloaded so it becomes the root of its own
                // document, which is why DocumentElement is read after decryption.
                var xml = serializer.ToXml(encryptedData);
                doc.LoadXml(xml.OuterXml);

                // The cast requires the certificate's private key to be RSA; that key unwraps the
                // session key.
                var xe = new RsaEncryptedXml(doc, (RSA)encryptionCertificate.PrivateKey);
                xe.DecryptDocument();
            }
            catch (CryptographicException e)
            {
                // Only CryptographicException is wrapped; any other exception propagates
                // unchanged.
                throw new SamlEncryptedAssertionException("Unable to decrypt assertion", e);
            }

            return doc.DocumentElement;
        }

        /// <summary>
        /// Decrypts the aes GCM.
        /// </summary>
        /// <param name="encryptedData">The encrypted data.</param>
        /// <param name="encryptionCertificate">The encryption certificate.</param>
        /// <returns></returns>
        /// <exception cref="SamlEncryptedAssertionException">
        /// Unsupported encryption algorithm
        /// or
        /// Could not parse encrypted session key
        /// or
        /// Unable to decrypt assertion
        /// or
        /// Failed to decrypt assertion
        /// </exception>
        protected XmlElement DecryptAesGcm(EncryptedData encryptedData, X509Certificate2 encryptionCertificate)
        {
            // Both sizes are in bits: a 96-bit IV is read as a 12-byte nonce prefix, and the
            // 128-bit tag is the last 16 bytes of the cipher value.
            int ivSize, tagLength;

            // Both supported GCM variants use the same IV and tag sizes. The AES key size follows
            // from the length of the unwrapped session key.
            if (encryptedData.EncryptionMethod.KeyAlgorithm == "http://www.w3.org/2009/xmlenc11#aes128-gcm")
            {
                ivSize = 96;
                tagLength = 128;
            }
            else if (encryptedData.EncryptionMethod.KeyAlgorithm == "http://www.w3.org/2009/xmlenc11#aes256-gcm")
            {
                ivSize = 96;
                tagLength = 128;
            }
            else
            {
                throw new SamlEncryptedAssertionException("Unsupported encryption algorithm");
            }

            EncryptedKey encryptedKey = null;
            // Only the first EncryptedKey clause is used; later ones are ignored.
            foreach (var keyInfo in encryptedData.KeyInfo)
            {
                if (encryptedKey == null && keyInfo is KeyInfoEncryptedKey encryptionKey)
                {
                    encryptedKey = encryptionKey.EncryptedKey;
                }
            }

            if (encryptedKey == null)
            {
                throw new SamlEncryptedAssertionException("Could not parse encrypted session key");
            }

            byte[] sessionKey;
            try
            {
                // OAEP padding is used only when the key algorithm is rsa-oaep-mgf1p or rsa-oaep; any
                // other value falls back to PKCS#1 v1.5.
                sessionKey = EncryptedXml.DecryptKey(
                    encryptedKey.CipherData.CipherValue,
                    (RSA)encryptionCertificate.PrivateKey,
                    RsaEncryptedXml.UsesOaep(encryptedKey));
            }
            catch (CryptographicException e)
            {
                throw new SamlEncryptedAssertionException("Unable to decrypt assertion", e);
            }

            // The CipherValue is laid out as nonce, then ciphertext with the tag appended. For
            // example, 12 + 100 + 16 = 128 bytes gives a 12-byte nonce and 116 bytes passed to
            // GCM, which yields 100 plaintext bytes.
            using (var memoryStream = new MemoryStream(encryptedData.CipherData.CipherValue))
            using (var reader = new BinaryReader(memoryStream))
            {
                var nonce = reader.ReadBytes(ivSize / 8);

                var cipher = new GcmBlockCipher(new AesEngine());
                // An empty byte array is given as associated data, so nothing beyond the
                // ciphertext itself is authenticated.
                var parameters = new AeadParameters(new KeyParameter(sessionKey), tagLength, nonce, new byte[0]);
                cipher.Init(false, parameters);

                var cipheredBytes = reader.ReadBytes(encryptedData.CipherData.CipherValue.Length - nonce.Length);
                var plainTextBytes = new byte[cipher.GetOutputSize(cipheredBytes.Length)];

                try
                {
                    var plainTextLength = cipher.ProcessBytes(cipheredBytes, 0, cipheredBytes.Length, plainTextBytes, 0);
                    // DoFinal verifies the tag; a tag mismatch or input too short to hold a tag
                    // raises InvalidCipherTextException, so no plaintext is returned on failure.
                    cipher.DoFinal(plainTextBytes, plainTextLength);
                }
                catch (InvalidCipherTextException e)
                {
                    throw new SamlEncryptedAssertionException("Failed to decrypt assertion", e);
                }

                // The plaintext is decoded as UTF-8 and parsed into a new document whose root is
                // the decrypted assertion.
                return Encoding.UTF8.GetString(plainTextBytes).CreateFromString().DocumentElement;
            }
        }
    }
}

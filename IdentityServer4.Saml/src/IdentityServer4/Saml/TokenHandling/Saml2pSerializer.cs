/*
 * Extends the SAML2 serializer so that an EncryptedID is decrypted with the certificate given at
 * construction and then read as an ordinary NameID. ReadEncryptedId takes the inner XML of
 * EncryptedID, loads it as EncryptedData, and decrypts it. It then passes the decrypted XML
 * through a fresh reader to the base ReadNameId.
 */
using IdentityServer4.Saml.Extensions;
using Microsoft.IdentityModel.Tokens.Saml2;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace IdentityServer4.Saml.TokenHandling
{
    public class Saml2pSerializer : Saml2Serializer
    {
        private readonly X509Certificate2 encryptionCertificate;
        public Saml2pSerializer(X509Certificate2 encryptionCertificate = null)
        {
            this.encryptionCertificate = encryptionCertificate;
        }
        protected override Saml2NameIdentifier ReadEncryptedId(XmlDictionaryReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            reader.MoveToContent();

            // When the reader is not positioned on an EncryptedID start tag, ReadStartElement
            // throws an XmlException. Any other element is therefore rejected here.
            if (!reader.IsStartElement("EncryptedID", "urn:oasis:names:tc:SAML:2.0:assertion"))
            {
                reader.ReadStartElement("EncryptedID", "urn:oasis:names:tc:SAML:2.0:assertion");
            }

            System.Security.Cryptography.Xml.EncryptedData encryptedData = new System.Security.Cryptography.Xml.EncryptedData();
            // ReadInnerXml returns the markup inside EncryptedID, which is the EncryptedData
            // element. It also moves the outer reader past the EncryptedID end tag.
            string encrContent = reader.ReadInnerXml();

            encryptedData.LoadXml(encrContent.CreateFromString().DocumentElement);

            var decryptResults = encryptedData.Decrypt(encryptionCertificate);
            using (StringReader sr = new StringReader(decryptResults.DecryptedData))
            {
                using (XmlReader ew = XmlReader.Create(sr))
                {
                    // The base ReadNameId reads from a new reader over the decrypted text, so it
                    // sees plain NameID XML, as if the identifier had never been encrypted.
                    using (XmlDictionaryReader newReader = XmlDictionaryReader.CreateDictionaryReader(ew))
                    {
                        return ReadNameId(newReader);
                    }
                }
            }
        }
    }
}

using System;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace IdentityServer4.Saml.TokenHandling
{
    public class EncryptedDataSerializer
    {
        /// <summary>
        /// Converts an <see cref="EncryptedData"/> object to an XML element.
        /// </summary>
        /// <param name="encryptedData">The <see cref="EncryptedData"/> to convert.</param>
        /// <returns>An XML representation of the <see cref="EncryptedData"/>.</returns>
        public XmlElement ToXml(EncryptedData encryptedData)
        {
            if (encryptedData == null)
            {
                throw new ArgumentNullException(nameof(encryptedData));
            }

            // When KeyInfo holds no entries, the XML from GetXml is returned without changes.
            var encryptedDataXml = encryptedData.GetXml();

            // Sometimes an XmlElement that already contains a child
            // EncryptedKey element is returned by EncryptedData.GetXml().
            // Other times GetXml() drops EncryptedKey objects contained
            // in EncryptedData.KeyInfo.
            //
            // Check KeyInfo for EncryptedKey entries that have been dropped
            // and add them the XmlElement returned by GetXml().
            if (encryptedData.KeyInfo.Count > 0)
            {
                var encryptedKeyNodes = encryptedDataXml.GetElementsByTagName(
                    "EncryptedKey", EncryptedXml.XmlEncNamespaceUrl);

                // Keys are added only when none are present, so a key is never written twice.
                if (encryptedKeyNodes.Count == 0)
                {
                    AddEncryptedKeyNodes(encryptedDataXml, encryptedData);
                }
            }

            return encryptedDataXml;
        }

        private void AddEncryptedKeyNodes(XmlElement encryptedDataXml, EncryptedData encryptedData)
        {
            foreach (var key in encryptedData.KeyInfo)
            {
                if (key is KeyInfoEncryptedKey encryptedKey)
                {
                    // Only EncryptedKey entries get added; other KeyInfo clauses are left out.
                    encryptedDataXml.AppendChild(encryptedKey.GetXml());
                }
            }
        }
    }
}

/*
 * Serializes an EncryptedData to XML and makes sure any encrypted keys held in its KeyInfo also
 * appear as EncryptedKey elements appended to the result.
 */
using System;
using System.Security.Cryptography.Xml;
using System.Xml;
using Cydetra.Saml.Extensions;

namespace Cydetra.Saml.TokenHandling
{
    public class EncryptedDataSerializer
    {
        public XmlElement ToXml(EncryptedData encryptedData)
        {
            if (encryptedData == null)
            {
                throw new ArgumentNullException("encryptedData");
            }
            XmlElement xmlElement = encryptedData.GetXml();
            // Keys are appended only when KeyInfo has clauses and the output has no EncryptedKey
            // in the xmlenc namespace yet, so keys already present are not duplicated.
            if (encryptedData.KeyInfo.Count > 0 && xmlElement.GetElementsByTagName("EncryptedKey", "http://www.w3.org/2001/04/xmlenc#").Count == 0)
            {
                foreach (object keyInfo in encryptedData.KeyInfo)
                {
                    // KeyInfo clauses of any other type are skipped.
                    KeyInfoEncryptedKey keyInfoEncryptedKey = keyInfo as KeyInfoEncryptedKey;
                    if (keyInfoEncryptedKey != null)
                    {
                        xmlElement.AppendChild(keyInfoEncryptedKey.GetXml());
                    }
                }
            }
            return xmlElement;
        }
    }
}

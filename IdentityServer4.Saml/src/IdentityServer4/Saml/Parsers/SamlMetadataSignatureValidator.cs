/*
 * Checks the XML signatures in a metadata document against the first X509Certificate found in that
 * same document. The text is loaded with whitespace preserved, since any change to signed content
 * breaks the signature. Each element named Signature is then verified with the certificate's RSA
 * public key, and the certificate chain is checked as well. Either failure, or the absence of any
 * signature, throws a logged CryptographicException.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Microsoft.IdentityModel.Logging;

namespace IdentityServer4.Saml.Parsers
{
    public class SamlMetadataSignatureValidator : ISamlMetadataSignatureValidator
    {
        private const string Signature = "Signature";
        private const string Certificate = "X509Certificate";
        private const string NoSignatureMessage = "No signature element could be found in the metadata document";
        private const string InvalidSignatureMessage = "The signature of the metadata document could not be verified";

        public void Validate(string metadataXml)
        {
            var xmlDocument = new XmlDocument();
            var stringReader = new StringReader(metadataXml);
            var xmlReaderSettings = new XmlReaderSettings { IgnoreWhitespace = false };

            using (var xmlReader = XmlReader.Create(stringReader, xmlReaderSettings))
            {
                xmlDocument.PreserveWhitespace = true;
                xmlDocument.Load(xmlReader);
            }

            var signedXml = new SignedXml(xmlDocument);
            // GetElementsByTagName matches the qualified name, so only unprefixed Signature and
            // X509Certificate elements are found.
            var signatureNodes = xmlDocument.GetElementsByTagName(Signature);
            // With no X509Certificate element, the indexer returns null and reading InnerText
            // throws.
            var certificate = new X509Certificate2(Convert.FromBase64String(xmlDocument.GetElementsByTagName(Certificate)[0].InnerText));

            if (signatureNodes.Count <= 0)
            {
                throw LogHelper.LogException<CryptographicException>(NoSignatureMessage);
            }

            // Each LoadXml replaces the signature the SignedXml holds, so every signature must
            // pass for the loop to finish.
            foreach (XmlElement signatureNode in signatureNodes)
            {
                signedXml.LoadXml(signatureNode);

                // The certificate is read from the document, so it must also chain to a trusted
                // root for the signature to prove where the metadata comes from.
                if (!signedXml.CheckSignature(certificate.GetRSAPublicKey()) || !certificate.Verify())
                {
                    throw LogHelper.LogException<CryptographicException>(InvalidSignatureMessage);
                }
            }
        }
    }
}

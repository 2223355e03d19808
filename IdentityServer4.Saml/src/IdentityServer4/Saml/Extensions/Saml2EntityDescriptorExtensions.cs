/*
 * Turns an entity descriptor into metadata XML text. Saml2MetadataSerializer writes into a string
 * buffer without an XML declaration. The result is then re-parsed so the first XML-DSig Signature
 * element can be moved to be the root's first child before the text is returned.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using IdentityServer4.Saml.Models;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Xml;
using Cydetra.IdentityModel.Metadata;

namespace IdentityServer4.Saml.Extensions
{
    public static class Saml2EntityDescriptorExtensions
    {
        public static string ToMetadata(this Saml2EntityDescriptor descriptor)
        {
            var serializer = new Saml2MetadataSerializer();
            var sb = new StringBuilder(512);

            using (var sw = new StringWriter(sb))
            {
                // The nested usings dispose the writer before the buffer is read, so all
                // serialized output is flushed into sb first.
                using (var writer = XmlWriter.Create(sw, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {

                    serializer.WriteMetadata(writer, descriptor);
                }
            }

            // reorder Signature to the front...getting schema validation errors is using (metadata).Signature is present            
            var xml = System.Xml.Linq.XElement.Parse(sb.ToString());
            // Descendants searches the whole tree, so a Signature at any depth is moved to the
            // root front; only the first one found is moved.
            var signature = xml.Descendants().FirstOrDefault(element => element.Name == SignatureElementName);
            if (signature != null)
            {
                signature.Remove();
                xml.AddFirst(signature);
            }

            // XElement.ToString emits indented text, still without an XML declaration.
            return xml.ToString();
        }

        /// <summary>
        /// Matches Signature only in the XML-DSig namespace, so same-named elements in other
        /// namespaces are not moved.
        /// </summary>
        private static readonly System.Xml.Linq.XName SignatureElementName = System.Xml.Linq.XNamespace.Get(SignedXml.XmlDsigNamespaceUrl) + "Signature"; 
    }
}

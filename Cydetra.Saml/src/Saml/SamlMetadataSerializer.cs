using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Models;

namespace Cydetra.Saml;

/// <summary>
/// Writes a SAML entity descriptor with its validUntil and cacheDuration. A signature is moved
/// to the front of the descriptor, where the metadata schema expects it.
/// </summary>
public class SamlMetadataSerializer : MetadataSerializer, ISamlMetadataSerializer
{
    /// <summary>
    /// Matched by XML-DSig namespace as well as name, so a Signature element in any other namespace
    /// is not moved.
    /// </summary>
    private static readonly XName SignatureElementName = XNamespace.Get(SignedXml.XmlDsigNamespaceUrl) + "Signature";

    public Task<string> Serialize(SamlEntityDescriptor entityDescriptor)
    {
        ArgumentNullException.ThrowIfNull(entityDescriptor);

        var builder = new StringBuilder();
        // Without this, writing to a StringBuilder would add a declaration naming UTF-16.
        using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = true }))
        {
            WriteMetadata(writer, entityDescriptor);
        }

        // Whitespace is kept on reparse and written back unformatted, so the serialized content is
        // not altered.
        var xml = XElement.Parse(builder.ToString(), LoadOptions.PreserveWhitespace);
        // Only a direct-child Signature is moved.
        var signature = xml.Element(SignatureElementName);
        if (signature != null)
        {
            signature.Remove();
            xml.AddFirst(signature);
        }

        return Task.FromResult(xml.ToString(SaveOptions.DisableFormatting));
    }

    protected override void WriteCustomAttributes<T>(XmlWriter writer, T source)
    {
        if (source is SamlEntityDescriptor entityDescriptor)
        {
            if (entityDescriptor.ValidUntil.HasValue)
            {
                writer.WriteAttributeString("validUntil", entityDescriptor.ValidUntil.Value.ToSaml2DateTimeString());
            }

            if (!string.IsNullOrWhiteSpace(entityDescriptor.CacheDuration))
            {
                writer.WriteAttributeString("cacheDuration", entityDescriptor.CacheDuration);
            }
        }

        // Base attributes follow the SAML ones, whatever the source type.
        base.WriteCustomAttributes(writer, source);
    }
}

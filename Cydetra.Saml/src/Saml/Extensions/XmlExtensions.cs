using System.Xml;
using System.Xml.Linq;

namespace Cydetra.Saml.Extensions;

/// <summary>
/// Safe XML document creation and the small XML helpers of the SAML message classes.
/// </summary>
public static class XmlExtensions
{
    /// <summary>
    /// An empty document that keeps whitespace (signatures depend on it) and resolves no external
    /// resources.
    /// </summary>
    public static XmlDocument Create() => new XmlDocument { PreserveWhitespace = true, XmlResolver = null };

    /// <summary>
    /// Loads a document with DTD processing prohibited.
    /// </summary>
    public static XmlDocument CreateFromString(this string xml)
    {
        var document = Create();
        using var stringReader = new StringReader(xml);
        using var reader = stringReader.CreateXmlReader();
        document.Load(reader);
        return document;
    }

    public static XmlReader CreateXmlReader(this TextReader textReader) =>
        XmlReader.Create(textReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });

    public static XElement ToXElement(this XmlElement element) => XElement.Parse(element.OuterXml, LoadOptions.PreserveWhitespace);

    /// <summary>
    /// Places the signature where the SAML schema expects it: right after the Issuer element, or
    /// first when the message has no Issuer.
    /// </summary>
    public static void SignMessage(this XmlElement message, XmlElement signature)
    {
        var imported = message.OwnerDocument.ImportNode(signature, true);
        var issuer = message.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.LocalName == "Issuer");
        if (issuer != null)
        {
            message.InsertAfter(imported, issuer);
        }
        else
        {
            message.PrependChild(imported);
        }
    }

    public static XElement AddAttributeIfNotNull(this XElement element, XName name, object value)
    {
        if (value != null)
        {
            element.Add(new XAttribute(name, value));
        }

        return element;
    }

    /// <summary>
    /// Returns the added element, or null when the value is null.
    /// </summary>
    public static XElement AddElementIfNotNull(this XElement element, XName name, object value)
    {
        if (value == null)
        {
            return null;
        }

        var child = new XElement(name, value);
        element.Add(child);
        return child;
    }

    /// <summary>
    /// Reads an element whose content is a URI; null when the content is not a URI of that kind.
    /// </summary>
    public static Uri ReadUriElement(this XmlReader reader, UriKind uriKind)
    {
        var value = reader.ReadElementContentAsString();
        return Uri.TryCreate(value, uriKind, out var uri) ? uri : null;
    }
}

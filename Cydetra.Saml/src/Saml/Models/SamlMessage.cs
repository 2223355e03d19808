namespace Cydetra.Saml.Models;

using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Exceptions;
using Extensions;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.IdentityModel.Metadata;

/// <summary>
/// A base SAML 2.0 message
/// </summary>
public abstract class SamlMessage
{
    /// <summary>
    /// Converts the message to an XmlElement
    /// </summary>
    /// <returns>An XmlElement instance.</returns>
    public abstract XmlElement ToXml();

    /// <summary>
    /// The identifier of this message
    /// </summary>
    public Saml2Id Id { get; set; }

    /// <summary>
    /// The type of this message
    /// </summary>
    public string Type { get; set; }

    /// <summary>
    /// The version of the SAML protocol used for this message.
    /// </summary>
    public string Version { get; set; }

    public EntityId Issuer { get; set; }

    public string IssueInstant { get; set; }

    public Uri Destination { get; set; }

    /// <summary>
    /// Builds the shared root element; subclasses append their own children after Issuer.
    /// </summary>
    protected virtual XElement ToXElement()
    {
        var xDocument = new XElement(SamlConstants.NameSpaces.Protocol + Type);
        xDocument.Add(new XAttribute(XNamespace.Xmlns + "saml2p", "urn:oasis:names:tc:SAML:2.0:protocol"));
        xDocument.Add(new XAttribute(XNamespace.Xmlns + "saml2", "urn:oasis:names:tc:SAML:2.0:assertion"));

        // Saml2 Required Attributes
        xDocument.AddAttributeIfNotNull("ID", Id.Value);
        xDocument.AddAttributeIfNotNull("Version", Version);
        xDocument.AddAttributeIfNotNull("IssueInstant", IssueInstant);

        // Saml2 Optional Attributes
        xDocument.AddAttributeIfNotNull("Destination", Destination?.OriginalString);

        // Issuer goes in the assertion namespace, while the root uses the protocol namespace.
        xDocument.AddElementIfNotNull(SamlConstants.NameSpaces.Assertion + "Issuer", Issuer?.Id);

        return xDocument;
    }

    protected static XElement LoadXElement(string xml)
    {
        if (string.IsNullOrWhiteSpace(xml))
        {
            throw new ArgumentNullException(nameof(xml));
        }

        // .NET defaults to an XmlResolver that will go get a remote DTD.
        var settings = new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Ignore,
            XmlResolver = null
        };
        using (var stringReader = new StringReader(xml))
        using (var xmlReader = XmlReader.Create(stringReader, settings))
        {
            // Whitespace is preserved so the text round-trips without reformatting.
            var document = XDocument.Load(xmlReader, LoadOptions.PreserveWhitespace);
            return document.Root;
        }
    }

    protected static XmlElement LoadXmlElement(string xml)
    {
        if (string.IsNullOrWhiteSpace(xml))
        {
            throw new ArgumentNullException(nameof(xml));
        }

        var messageXmlDocument = XmlExtensions.CreateFromString(xml);

        return messageXmlDocument.DocumentElement;
    }
}

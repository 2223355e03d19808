/*
 * Models a SAML 2.0 ArtifactResponse carried in a SOAP envelope, together with the protocol
 * message it delivers. Parsing uses two views of the same input. An XElement, searched loosely by
 * local name, supplies the ID, version, issuer, status and the kind of embedded message. A second
 * XmlDocument parse of the raw string supplies the outer XML of the ArtifactResponse and of that
 * embedded message, through strict namespace lookups. ToXml rebuilds the element from the
 * inherited properties via ToXElement and appends a copy of the stored embedded message.
 */
namespace Cydetra.Saml.Models;

using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Exceptions;
using Extensions;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.IdentityModel.Metadata;

/// <summary>
/// A saml-2 Artifact Response
/// </summary>
public class SamlArtifactResponse : SamlResponse
{
    public string ArtifactResponseXml { get; set; }

    public string SamlMessageXml { get; set; }

    public string SamlMessageType { get; set; }

    public SamlArtifactResponse()
    {
        Id = new Saml2Id($"_{Guid.NewGuid():N}");
        Version = "2.0";
        Type = "ArtifactResponse";
    }

    /// <summary>
    /// The raw string is passed along with its parsed form so the constructor can cut fragments
    /// from a second parse of that same text.
    /// </summary>
    public SamlArtifactResponse(string xml) : this(LoadXElement(xml), xml)
    {
        
    }

    internal SamlArtifactResponse(XElement xml, string originalXml)
    {
        if (xml == null)
        {
            throw new ArgumentNullException(nameof(xml));
        }

        if (string.IsNullOrWhiteSpace(originalXml))
        {
            throw new ArgumentNullException(nameof(originalXml));
        }

        var xName = xml.Name.Namespace;
        // The root must be in the SOAP 1.1 envelope namespace; only the root is checked, not that
        // it is an Envelope element.
        if (xName != "http://schemas.xmlsoap.org/soap/envelope/")
        {
            throw new SamlXmlParsingException("Invalid Soap envelop namespace");
        }

        var artifactResponse = xml.Descendants().FirstOrDefault(x => x.Name.LocalName == "ArtifactResponse");
        if (artifactResponse == null)
        {
            throw new SamlXmlParsingException("Artifact Response not found in Soap Request");
        }

        Version = artifactResponse.Attribute("Version")?.Value;
        // Exact match: a missing Version (null) or any other spelling throws.
        if (Version != "2.0")
        {
            throw new SamlNotSupportedException("Unsupported SAML Version '" + Version + "'");
        }

        Type = artifactResponse.Name.LocalName;

        var id = artifactResponse.Attribute("ID")?.Value;
        if (id == null)
        {
            throw new InvalidOperationException("Invalid Artifact Response ID");
        }

        Id = new Saml2Id(id);

        IssueInstant = artifactResponse.Attribute("IssueInstant")?.Value;

        InResponseTo = new Saml2Id(artifactResponse.Attribute("InResponseTo")?.Value);

        var issuer = artifactResponse.Elements().FirstOrDefault(x => x.Name.LocalName == "Issuer")?.Value;
        if (!string.IsNullOrWhiteSpace(issuer))
        {
            Issuer = new EntityId(issuer);
        }

        var originalXmlElement = LoadXmlElement(originalXml);

        // This lookup is strict. ArtifactResponse must be a direct child of a SOAP Body that is
        // itself a direct child of the root, each in its exact namespace. If either is missing,
        // the indexer returns null and the chained access throws NullReferenceException, even when
        // the looser search above succeeded.
        ArtifactResponseXml = originalXmlElement["Body", "http://schemas.xmlsoap.org/soap/envelope/"]["ArtifactResponse", "urn:oasis:names:tc:SAML:2.0:protocol"].OuterXml;

        // Takes the first descendant, at any depth and in any namespace, that has one of these
        // four names; in document order the outermost match comes first. If none matches,
        // SamlMessageXml and SamlMessageType stay null.
        var embeddedSamlMessage = artifactResponse.Descendants().FirstOrDefault(x =>
            x.Name.LocalName == "AuthnRequest" || x.Name.LocalName == "LogoutRequest" || x.Name.LocalName == "Response" ||
            x.Name.LocalName == "LogoutResponse");
        if (embeddedSamlMessage != null)
        {
            // The same message is found again by name in the XmlDocument, where it must be a
            // direct child of ArtifactResponse in the protocol namespace.
            var embeddedArtifactResponseXmlString = originalXmlElement["Body", "http://schemas.xmlsoap.org/soap/envelope/"]["ArtifactResponse", "urn:oasis:names:tc:SAML:2.0:protocol"][embeddedSamlMessage.Name.LocalName, "urn:oasis:names:tc:SAML:2.0:protocol"].OuterXml;
            SamlMessageXml = embeddedArtifactResponseXmlString;
            SamlMessageType = embeddedSamlMessage.Name.LocalName;
        }

        // Status is looked up directly under the ArtifactResponse element.
        var statusElement = artifactResponse.Element(SamlConstants.NameSpaces.Protocol + "Status");
        var status = statusElement?.Element(SamlConstants.NameSpaces.Protocol + "StatusCode");
        var statusValue = status?.Attribute("Value")?.Value;
        // Status is set only when Status/StatusCode carries a non-blank Value; otherwise Status
        // keeps whatever value it already had.
        if (!string.IsNullOrWhiteSpace(statusValue))
        {
            Status = new SamlResponseStatus(statusValue)
            {
                Message = statusElement.Element(SamlConstants.NameSpaces.Protocol + "StatusMessage")?.Value,
                Detail = statusElement.Element(SamlConstants.NameSpaces.Protocol + "StatusDetail")?.Value
            };
        }
    }

    public override XmlElement ToXml()
    {
        var element = ToXElement();

        if (!string.IsNullOrWhiteSpace(SamlMessageXml))
        {
            // The stored message text is parsed again and a copy is appended as the last child of
            // the element from ToXElement; a blank SamlMessageXml adds nothing.
            var samlMessage = LoadXElement(SamlMessageXml);
            element.Add(new XElement(samlMessage));
        }

        var document = XmlExtensions.Create();
        // The XElement tree is loaded into a new XmlDocument through a reader, so that callers
        // receive an XmlElement.
        using (var reader = element.CreateReader())
        {
            document.Load(reader);
        }

        return document.DocumentElement;
    }
}

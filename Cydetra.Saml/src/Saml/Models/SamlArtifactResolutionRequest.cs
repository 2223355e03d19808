/*
 * Represents a SAML 2.0 ArtifactResolve message, either created fresh for sending or read from an
 * incoming SOAP message. The parsing constructor finds the ArtifactResolve element anywhere below
 * the envelope root. It checks the version and ID, then copies the attributes, issuer and artifact
 * into the properties inherited from SamlMessage. ToXml goes the other way: it builds the bare
 * ArtifactResolve element through the base ToXElement and appends the artifact. It writes no SOAP
 * envelope, so its output cannot be passed straight back to the parsing constructor.
 */
namespace Cydetra.Saml.Models;

using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using Microsoft.IdentityModel.Tokens.Saml2;

/// <summary>
/// A saml-2 artifact Request
/// </summary>
public class SamlArtifactResolutionRequest : SamlMessage
{
    public SamlArtifactResolutionRequest()
    {
        // A fresh ID is an underscore followed by the 32 hex digits of a new GUID, so the value
        // never starts with a digit, which an XML ID may not do.
        Id = new Saml2Id($"_{Guid.NewGuid():N}");
        Version = "2.0";
        Type = "ArtifactResolve";
    }

    public SamlArtifactResolutionRequest(string request): this(LoadXElement(request))
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }
    }

    public SamlArtifactResolutionRequest(XElement xml)
    {
        if (xml == null)
        {
            throw new ArgumentNullException(nameof(xml));
        }

        var xName = xml.Name.Namespace;
        // Only the root's namespace is checked, and it must be the SOAP 1.1 envelope namespace; a
        // bare ArtifactResolve root throws here.
        if (xName != "http://schemas.xmlsoap.org/soap/envelope/")
        {
            throw new SamlXmlParsingException("Invalid Soap envelop namespace");
        }

        // The search spans all descendants and ignores namespaces, taking the first element whose
        // local name matches.
        var artifactResolve = xml.Descendants().FirstOrDefault(x => x.Name.LocalName == "ArtifactResolve");
        if (artifactResolve == null)
        {
            throw new SamlXmlParsingException("ArtifactResolve not found in SOAP message");
        }

        Version = artifactResolve.Attribute("Version")?.Value;
        // The comparison is exact, so a missing Version attribute (null) or a value such as "2.00"
        // both throw.
        if (Version != "2.0")
        {
            throw new SamlNotSupportedException("Unsupported SAML Version '" + Version + "'");
        }

        Type = artifactResolve.Name.LocalName;

        var id = artifactResolve.Attribute("ID")?.Value;
        if (id == null)
        {
            throw new InvalidOperationException();
        }

        Id = new Saml2Id(id);

        IssueInstant = artifactResolve.Attribute("IssueInstant")?.Value;

        var destination = artifactResolve.Attribute("Destination")?.Value;
        if (!string.IsNullOrWhiteSpace(destination))
        {
            Destination = new Uri(destination);
        }

        var issuer = artifactResolve.Elements().FirstOrDefault(x => x.Name.LocalName == "Issuer")?.Value;
        if (!string.IsNullOrWhiteSpace(issuer))
        {
            Issuer = new EntityId(issuer);
        }

        Artifact = artifactResolve.Elements().FirstOrDefault(x => x.Name.LocalName == "Artifact")?.Value;
        // Keeps the whole ArtifactResolve element serialized without indentation, alongside the
        // parsed properties.
        ArtifactRequestXml = artifactResolve.ToString(SaveOptions.DisableFormatting);
    }

    public override XmlElement ToXml()
    {
        var element = ToXElement();

        element.AddElementIfNotNull(SamlConstants.NameSpaces.Protocol + "Artifact", Artifact);

        var document = XmlExtensions.Create();
        using (var reader = element.CreateReader())
        {
            document.Load(reader);
        }

        return document.DocumentElement;
    }

    public string Artifact { get; set; }

    public string ArtifactRequestXml { get; set; }
}

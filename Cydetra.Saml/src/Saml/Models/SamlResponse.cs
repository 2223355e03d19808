/*
 * Models a SAML protocol response: it parses incoming response XML into typed properties and
 * writes its own properties back out as XML. Parsing walks an XElement but also needs the original
 * XML text, from which the plain or encrypted assertion is lifted as an XmlElement. Writing builds
 * on the base message's XElement, adds InResponseTo, Status and any Assertion, and ToXml converts
 * that tree into an XmlElement.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Xml;
using System.Xml.Linq;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;

namespace Cydetra.Saml.Models;

public class SamlResponse : SamlMessage
{
    public SamlResponse()
    {
        // New responses get an ID of an underscore followed by 32 hex digits; the underscore keeps
        // the value a valid XML ID, which may not begin with a digit.
        Id     = new Saml2Id($"_{Guid.NewGuid():N}");
        Version = "2.0";
    }

    public SamlResponse(string request)
        : this(LoadXElement(request), request)
    {
        ArgumentNullException.ThrowIfNull(request);
    }

    public SamlResponse(XElement xml, string originalXml)
    {
        ParseXml(xml, originalXml);
    }

    public Saml2Id              InResponseTo   { get; set; } = null!;
    public SamlResponseStatus   Status         { get; set; } = null!;
    public Saml2Assertion       Assertion      { get; set; } = null!;
    public ClaimsIdentity       Identity       { get; set; } = null!;

    public XmlElement AssertionXml          { get; set; } = null!;
    public XmlElement EncryptedAssertionXml { get; set; } = null!;

    internal void ParseXml(XElement xml, string originalXml)
    {
        if (xml == null)
        {
            throw new ArgumentNullException(nameof(xml));
        }

        if (string.IsNullOrWhiteSpace(originalXml))
        {
            throw new ArgumentNullException(nameof(originalXml));
        }

        // The root must be in the SAML protocol namespace and carry Version 2.0, otherwise parsing
        // stops before ID or any later property is read.
        if (xml.Name.Namespace != SamlConstants.NameSpaces.Protocol)
        {
            throw new SamlXmlParsingException($"Invalid SAMLResponse namespace");
        }

        Version = xml.Attribute("Version")?.Value;

        if (Version != SamlConstants.Versions.Version20)
        {
            throw new SamlNotSupportedException($"Unsupported SAML Version '{Version}'");
        }

        Type = xml.Name.LocalName;

        // ID is the one attribute that must be present; a missing ID throws
        // InvalidOperationException with no message.
        string id = xml.Attribute("ID")?.Value ?? throw new InvalidOperationException();
        Id = new Saml2Id(id);

        // IssueInstant is kept as the raw string and is not parsed here.
        IssueInstant = xml.Attribute("IssueInstant")?.Value;

        string destination = xml.Attribute("Destination")?.Value;

        // Destination is optional, but when present it must be an absolute URI; a relative value
        // fails parsing.
        if (!string.IsNullOrWhiteSpace(destination))
        {
            if (!Uri.TryCreate(destination, UriKind.Absolute, out Uri destinationUri))
            {
                throw new SamlXmlParsingException($"Destination Attribute does not contain a valid URI");
            }

            Destination = destinationUri;
        }

        string inResponseTo = xml.Attribute("InResponseTo")?.Value;

        if (!string.IsNullOrWhiteSpace(inResponseTo))
        {
            InResponseTo = new Saml2Id(inResponseTo);
        }

        string issuer = xml.Element(SamlConstants.NameSpaces.Assertion + "Issuer")?.Value;

        if (!string.IsNullOrWhiteSpace(issuer))
        {
            Issuer = new EntityId(issuer);
        }

        var status = xml.Element(SamlConstants.NameSpaces.Protocol + "Status");
        var statusCode = status?.Element(SamlConstants.NameSpaces.Protocol + "StatusCode");

        string statusCodeValue = statusCode?.Attribute("Value")?.Value;

        // Status is created only when StatusCode has a non-blank Value, so a Status element
        // without one leaves Status null.
        if (!string.IsNullOrWhiteSpace(statusCodeValue))
        {
            Status = new SamlResponseStatus(statusCodeValue)
            {
                Message = status.Element(SamlConstants.NameSpaces.Protocol + "StatusMessage")?.Value,
                Detail  = status.Element(SamlConstants.NameSpaces.Protocol + "StatusDetail")?.Value
            };
        }

        var assertions = xml.Elements(SamlConstants.NameSpaces.Assertion + "Assertion").ToList();

        if (assertions.Any())
        {
            // Only process 1 assertion for now
            if (assertions.Count != 1)
            {
                throw new SamlNotSupportedException($"Multiple assertions found in response");
            }

            // The assertion is taken from a fresh parse of originalXml, as the first child
            // Assertion element in the SAML assertion namespace, so AssertionXml comes from the
            // original text rather than from a conversion of xml.
            XmlElement samlResponseXml = LoadXmlElement(originalXml);

            AssertionXml = (XmlElement)samlResponseXml["Assertion", "urn:oasis:names:tc:SAML:2.0:assertion"];
        }

        // Only the first EncryptedAssertion is looked at, with no count check as for plain
        // assertions; a response holding both kinds fills both properties, reparsing originalXml
        // each time.
        var encryptedAssertions = xml.Element(SamlConstants.NameSpaces.Assertion + "EncryptedAssertion");

        if (encryptedAssertions != null)
        {
            XmlElement samlResponseXml = LoadXmlElement(originalXml);

            EncryptedAssertionXml = (XmlElement)samlResponseXml["EncryptedAssertion", "urn:oasis:names:tc:SAML:2.0:assertion"];
        }
    }

    public override XmlElement ToXml()
    {
        // The XElement tree is loaded into a new XmlDocument through a reader and its root
        // returned, giving callers such as SamlMessageXmlSerializer the XmlElement form.
        XElement xml = ToXElement();

        XmlDocument xmlResponse = XmlExtensions.Create();
        using XmlReader reader = xml.CreateReader();
        xmlResponse.Load(reader);

        return xmlResponse.DocumentElement!;
    }

    protected override XElement ToXElement()
    {
        XElement xml = base.ToXElement();

        // InResponseTo?.Value passes null when InResponseTo is unset.
        xml.AddAttributeIfNotNull("InResponseTo", InResponseTo?.Value);

        if (Status != null)
        {
            XElement status = new XElement(SamlConstants.NameSpaces.Protocol + "Status");
            // StatusMessage and StatusDetail are written inside Status, after StatusCode.
            XElement statusCode = new XElement(SamlConstants.NameSpaces.Protocol + "StatusCode", new XAttribute("Value", Status.Code));

            if (!string.IsNullOrWhiteSpace(Status.Message))
            {
                status.Add(new XElement(SamlConstants.NameSpaces.Protocol + "StatusMessage", Status.Message));
            }

            if (!string.IsNullOrWhiteSpace(Status.Detail))
            {
                status.Add(new XElement(SamlConstants.NameSpaces.Protocol + "StatusDetail", Status.Detail));
            }

            // AddFirst places StatusCode ahead of the message and detail even though it is added
            // last.
            status.AddFirst(statusCode);

            xml.Add(status);
        }

        if (Assertion != null)
        {
            xml.Add(Assertion.ToXml());
        }

        return xml;
    }
}

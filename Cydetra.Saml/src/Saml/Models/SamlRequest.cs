/*
 * Represents SAML 2.0 protocol requests such as AuthnRequest or LogoutRequest in one class, with
 * the message kind held in Type. ParseXml requires a protocol-namespace root with version 2.0 and
 * an ID. It then fills the optional properties from attributes and child elements, leaving each
 * null or default when its source is absent. ToXml starts from the inherited ToXElement, adds
 * whatever properties are set, and loads the result into an XmlDocument. The parameterless
 * constructor sets no Type, and ToXElement names the root from Type, so Type must be assigned
 * before ToXml.
 */
namespace Cydetra.Saml.Models;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using Microsoft.IdentityModel.Tokens.Saml2;

/// <summary>
/// A SAML AuthnRequest
/// </summary>
public class SamlRequest : SamlMessage
{
    public SamlRequest()
    {
        // Same ID scheme as the other messages: an underscore plus a 32-digit hex GUID, so the ID
        // never begins with a digit.
        Id = new Saml2Id($"_{Guid.NewGuid():N}");
        Version = "2.0";
    }

    public SamlRequest(string request) : this(LoadXElement(request))
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }
    }

    public SamlRequest(XElement xml)
    {
        ParseXml(xml);
    }

    protected void ParseXml(XElement xml)
    {
        if (xml == null)
        {
            throw new ArgumentNullException(nameof(xml));
        }

        var xName = xml.Name.Namespace;
        // The root itself must be the protocol message here, with an exact namespace match; a SOAP
        // envelope is rejected.
        if (xName !=  "urn:oasis:names:tc:SAML:2.0:protocol")
        {
            throw new SamlXmlParsingException("Invalid SAMLRequest namespace");
        }


        Version = xml.Attribute("Version")?.Value;
        if (Version != "2.0")
        {
            throw new SamlNotSupportedException("Unsupported SAML Version '" + Version + "'");
        }

        // Type is taken from the root's local name, so AuthnRequest, LogoutRequest and other
        // requests all take this path, each filling only the properties its content supplies.
        Type = xml.Name.LocalName;

        var id = xml.Attribute("ID")?.Value;
        if (id == null)
        {
            throw new InvalidOperationException();
        }
        
        Id = new Saml2Id(id);

        Version = xml.Attribute("Version")?.Value;

        ProtocolBinding = xml.Attribute("ProtocolBinding")?.Value;

        IssueInstant = xml.Attribute("IssueInstant")?.Value;

        NotOnOrAfter = xml.Attribute("NotOnOrAfter")?.Value;

        Reason = xml.Attribute("Reason")?.Value;

        // SessionIndex, NameID and Issuer are matched as direct children by local name in any
        // namespace. RequestedAuthnContext, Scoping, NameIDPolicy and Subject instead require the
        // exact namespaces from SamlConstants.
        SessionIndex = xml.Elements().FirstOrDefault(x => x.Name.LocalName == "SessionIndex")?.Value;

        var destination = xml.Attribute("Destination")?.Value;
        if (!string.IsNullOrWhiteSpace(destination))
        {
            // new Uri(string) needs an absolute URI, so a relative or malformed Destination throws
            // UriFormatException rather than being skipped; the same holds for the consumer URL
            // below.
            Destination = new Uri(destination);
        }

        var assertionConsumer = xml.Attribute("AssertionConsumerServiceURL")?.Value;
        if (!string.IsNullOrWhiteSpace(assertionConsumer))
        {
            AssertionConsumerServiceUrl = new Uri(assertionConsumer);
        }

        var assertionConsumerIndex = xml.Attribute("AssertionConsumerServiceIndex")?.Value;
        if (!string.IsNullOrWhiteSpace(assertionConsumerIndex))
        {
            // int.Parse is not wrapped like the boolean cases: "2" gives 2, but "two" throws
            // FormatException and "3000000000" throws OverflowException.
            AssertionConsumimgServiceIndex = int.Parse(assertionConsumerIndex);
        }

        var forceAuthn = xml.Attribute("ForceAuthn")?.Value;
        if (!string.IsNullOrWhiteSpace(forceAuthn))
        {
            try
            {
                // XmlConvert.ToBoolean accepts the XML Schema forms: "true" and "1" give true,
                // "false" and "0" give false. Anything else, such as "yes", becomes a
                // SamlXmlParsingException.
                ForceAuthentication = XmlConvert.ToBoolean(forceAuthn);
            }
            catch (FormatException ex)
            {
                throw new SamlXmlParsingException("ForceAuthn could not be parsed into a boolean", ex);
            }
        }

        var issuer = xml.Elements().FirstOrDefault(x => x.Name.LocalName == "Issuer")?.Value;
        if (!string.IsNullOrWhiteSpace(issuer))
        {
            Issuer = new EntityId(issuer); 
        }

        var requestedAuthenticationContext = xml.Element(SamlConstants.NameSpaces.Protocol + "RequestedAuthnContext");
        if (requestedAuthenticationContext != null)
        {
            var comparisonAttribute = requestedAuthenticationContext.Attributes("Comparison").ToList();
            // Comparison stays Exact when the attribute is absent.
            var comparison = Comparison.Exact;
            if (comparisonAttribute.Any())
            {
                // Matching ignores case. On an unrecognised value, TryParse sets comparison to the
                // enum's zero value, which need not be Exact, and no error is raised.
                Enum.TryParse(comparisonAttribute.First().Value, true, out comparison);
            }

            // Each class reference must be an absolute URI; a single malformed value throws
            // UriFormatException and fails the whole parse.
            var classReferences = requestedAuthenticationContext.Elements(SamlConstants.NameSpaces.Assertion + "AuthnContextClassRef").Select(element => new Uri(element.Value)).ToList();
            this.RequestedAuthenticationContext = new RequestedAuthenticationContext()
            {
                ContextClassReferences = classReferences,
                Comparison = comparison
            };
        }

        var scoping = xml.Element(SamlConstants.NameSpaces.Protocol + "Scoping")?.Element(SamlConstants.NameSpaces.Protocol + "IDPList");
        if (scoping != null)
        {
            // An IDPList that is present but empty still yields a non-null, empty list, so ToXml
            // writes Scoping back out.
            this.AllowedIdPs = new List<string>();
            foreach (var idpEntry in scoping.Elements(SamlConstants.NameSpaces.Protocol + "IDPEntry"))
            {
                // An IDPEntry without ProviderID adds a null entry; ToXml later skips blank
                // entries.
                this.AllowedIdPs.Add(idpEntry.Attribute("ProviderID")?.Value);
            }
        }

        var nameId = xml.Elements().FirstOrDefault(x => x.Name.LocalName == "NameID");
        if (!string.IsNullOrWhiteSpace(nameId?.Value))
        {
            NameId = new Saml2NameIdentifier(nameId.Value);

            var format = nameId.Attribute("Format");
            if (!string.IsNullOrWhiteSpace(format?.Value))
            {
                // The NameID Format must be an absolute URI, or UriFormatException is thrown.
                NameId.Format = new Uri(format.Value);
            }

            var spNameQualifier = nameId.Attribute("SPNameQualifier");
            if (!string.IsNullOrWhiteSpace(spNameQualifier?.Value))
            {
                NameId.SPNameQualifier = spNameQualifier.Value;
            }
        }

        var nameIdPolicy = xml.Element(SamlConstants.NameSpaces.Protocol + "NameIDPolicy");
        if (nameIdPolicy != null)
        {
            this.NameIdPolicy = new NameIdPolicy();

            var format = nameIdPolicy.Attribute("Format")?.Value;
            if (!string.IsNullOrWhiteSpace(format))
            {
                this.NameIdPolicy.Format = format;
            }

            var allowCreate = nameIdPolicy.Attribute("AllowCreate")?.Value;
            if (!string.IsNullOrWhiteSpace(allowCreate))
            {
                try
                {
                    NameIdPolicy.AllowCreate = XmlConvert.ToBoolean(allowCreate);
                }
                catch (FormatException ex)
                {
                    throw new SamlXmlParsingException("NameIdPolicy AllowCreate could not be parsed into a boolean", ex);
                }
            }
        }

        var subjectNameID = xml.Element(SamlConstants.NameSpaces.Assertion + "Subject")?.Element(SamlConstants.NameSpaces.Assertion + "NameID");
        if (subjectNameID != null)
        {
            var nameIdValue = subjectNameID.Value;
            var nameIdFormat = subjectNameID.Attribute("Format")?.Value;
            if (!string.IsNullOrWhiteSpace(nameIdValue))
            {
                Subject = new Saml2Subject(new Saml2NameIdentifier(nameIdValue));
                // The format is applied only when it is a well-formed URI string; a missing Format
                // returns false here and leaves the identifier without one.
                if (Uri.IsWellFormedUriString(nameIdFormat, UriKind.RelativeOrAbsolute))
                {
                    Subject.NameId.Format = new Uri(nameIdFormat);
                }
            }
        }
    }

    public int? AssertionConsumimgServiceIndex { get; set; }

    public Uri AssertionConsumerServiceUrl { get; set; }

    public string ProtocolBinding { get; set; }

    public Saml2NameIdentifier NameId { get; set; }

    public NameIdPolicy NameIdPolicy { get; set; }

    /// <summary>
    /// This field can be used to request that a particular session with an identity
    /// provider be returned
    /// </summary>
    public string SessionIndex { get; set; }

    public bool ForceAuthentication { get; set; }

    public RequestedAuthenticationContext RequestedAuthenticationContext { get; set; }

    public string NotOnOrAfter { get; set; }

    public string Reason { get; set; }

    public ICollection<string> AllowedIdPs { get; set; }

    public Saml2Subject Subject { get; set; }

    public override XmlElement ToXml()
    {
        var xDocument = ToXElement();

        // ToXElement has already written ID, Version, IssueInstant, Destination and the Issuer
        // element; the request-specific attributes follow in this fixed order.
        xDocument.AddAttributeIfNotNull("AssertionConsumerServiceURL", AssertionConsumerServiceUrl);
        xDocument.AddAttributeIfNotNull("AssertionConsumerServiceIndex", AssertionConsumimgServiceIndex);
        xDocument.AddAttributeIfNotNull("ProtocolBinding", ProtocolBinding);
        xDocument.AddAttributeIfNotNull("NotOnOrAfter", NotOnOrAfter);
        xDocument.AddAttributeIfNotNull("Reason", Reason);

        // ForceAuthn is written only when true; when it is omitted, ParseXml leaves
        // ForceAuthentication at false.
        if (ForceAuthentication)
        {
            xDocument.AddAttributeIfNotNull("ForceAuthn", "true");
        }

        if (this.NameIdPolicy != null)
        {
            var nameIdPolicyXml = new XElement(SamlConstants.NameSpaces.Protocol + "NameIDPolicy");
            nameIdPolicyXml.AddAttributeIfNotNull("AllowCreate", NameIdPolicy.AllowCreate);
            nameIdPolicyXml.AddAttributeIfNotNull("Format", NameIdPolicy.Format);
            xDocument.Add(nameIdPolicyXml);
        }

        if (this.RequestedAuthenticationContext != null)
        {
            var requestedAuthnContextXml = new XElement(SamlConstants.NameSpaces.Protocol + "RequestedAuthnContext");

            // Comparison is written lowercased, so Exact becomes "exact"; ParseXml matches
            // case-insensitively, so the value reads back the same.
            var comparison = RequestedAuthenticationContext.Comparison.ToString().ToLowerInvariant();
            requestedAuthnContextXml.AddAttributeIfNotNull("Comparison", comparison);

            foreach (var authnContextClassRef in RequestedAuthenticationContext.ContextClassReferences)
            {
                requestedAuthnContextXml.AddElementIfNotNull(SamlConstants.NameSpaces.Assertion + "AuthnContextClassRef", authnContextClassRef);
            }

            xDocument.Add(requestedAuthnContextXml);
        }

        // A non-null AllowedIdPs always produces a Scoping/IDPList pair, even when it is empty or
        // holds only blank entries. An empty list and null therefore give different XML.
        if (this.AllowedIdPs != null)
        {
            var scopingXml = new XElement(SamlConstants.NameSpaces.Protocol + "Scoping");

            var idpListXml = new XElement(SamlConstants.NameSpaces.Protocol + "IDPList");
            foreach (var allowedIdP in this.AllowedIdPs)
            {
                if (!string.IsNullOrWhiteSpace(allowedIdP))
                {
                    var idpEntryXml = new XElement(SamlConstants.NameSpaces.Protocol + "IDPEntry",
                        new XAttribute("ProviderID", allowedIdP));
                    idpListXml.Add(idpEntryXml);
                }

            }

            scopingXml.Add(idpListXml);
            xDocument.Add(scopingXml);
        }

        var nameIdXml = xDocument.AddElementIfNotNull(SamlConstants.NameSpaces.Assertion + "NameID", NameId?.Value);
        // SPNameQualifier and Format are added only when a NameID element was produced for a
        // non-null NameId value.
        if (nameIdXml != null)
        {
            nameIdXml.AddAttributeIfNotNull("SPNameQualifier", NameId?.SPNameQualifier);
            nameIdXml.AddAttributeIfNotNull("Format", NameId?.Format);
        }

        if (Subject != null)
        {
            xDocument.Add(Subject.ToXml());
        }

        if (!string.IsNullOrWhiteSpace(SessionIndex))
        {
            // SessionIndex is appended last, after NameID and Subject.
            xDocument.AddElementIfNotNull(SamlConstants.NameSpaces.Protocol + "SessionIndex", SessionIndex);
        }

        // The XElement tree is loaded into a new XmlDocument through a reader, so the method can
        // return an XmlElement.
        var xmlDocument = XmlExtensions.Create();
        using (var xmlReader = xDocument.CreateReader())
        {
            xmlDocument.Load(xmlReader);
        }

        return xmlDocument.DocumentElement;
    }
}

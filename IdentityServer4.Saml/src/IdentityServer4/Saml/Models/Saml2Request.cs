/*
 * Models a SAML 2.0 protocol request in both directions. The XML constructors read a received
 * request's attributes, plus its Issuer, NameID, SessionIndex and NameIDPolicy children, into
 * properties. ToXml writes those properties back out on top of the base ToXElement. The
 * parameterless constructor prepares an outgoing request with a fresh ID and version 2.0. ToXml
 * copies the LINQ to XML tree into a DOM document from XmlExtensions.Create, so callers receive an
 * XmlElement.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.IdentityModel.Metadata;
using IdentityServer4.Saml.Extensions;

namespace IdentityServer4.Saml.Models
{
    public class Saml2Request : Saml2Message
    {
        /// <summary>
        /// Creates an instance of <see cref="Saml2Request"/>.
        /// </summary>
        public Saml2Request()
        {
            // The ID is an underscore followed by the 32 hex digits of a GUID. The leading
            // underscore keeps it a valid XML name even when the GUID starts with a digit.
            Id = new Saml2Id($"_{Guid.NewGuid():N}");
            Version = "2.0";
        }

        /// <summary>
        /// Creates an instance of <see cref="Saml2Request"/> from its XML.
        /// </summary>
        public Saml2Request(string request) : this(ParseXml(request))
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
        }

        /// <summary>
        /// Creates an instance of <see cref="Saml2Request"/> from its <see cref="XElement"/>.
        /// </summary>
        public Saml2Request(XElement xml)
        {
            if (xml == null)
            {
                throw new ArgumentNullException(nameof(xml));
            }

            // The root must be in the SAML 2.0 protocol namespace; any local name is accepted and
            // kept in Type.
            if (xml.Name.Namespace != "urn:oasis:names:tc:SAML:2.0:protocol")
            {
                throw new XmlException("Invalid SAMLRequest namespace");
            }

            // Only version 2.0 is accepted, and a missing Version attribute also fails this check.
            if (xml.Attribute("Version")?.Value != "2.0")
            {
                throw new XmlException("Unsupported SAML Version");
            }

            Type = xml.Name.LocalName;
            // A missing ID attribute throws InvalidOperationException rather than XmlException.
            Id = new Saml2Id(xml.Attribute("ID")?.Value ?? throw new InvalidOperationException());
            Version = xml.Attribute("Version")?.Value;
            ProtocolBinding = xml.Attribute("ProtocolBinding")?.Value;
            IssueInstant = xml.Attribute("IssueInstant")?.Value;
            NotOnOrAfter = xml.Attribute("NotOnOrAfter")?.Value;
            Reason = xml.Attribute("Reason")?.Value;
            // The value is trimmed, then only "true" or "1" count as true; "false", "0", a missing
            // attribute or any other text gives false.
            var forceAuthn = xml.Attribute("ForceAuthn")?.Value?.Trim();
            ForceAuthentication = forceAuthn == "true" || forceAuthn == "1";
            // Child elements are matched by local name only, ignoring namespace, and the first
            // match wins.
            SessionIndex = xml.Elements().FirstOrDefault(x => x.Name.LocalName == "SessionIndex")?.Value;

            // A blank value leaves Destination null, while a non-blank value that is not an
            // absolute URI makes the Uri constructor throw UriFormatException.
            var destination = xml.Attribute("Destination")?.Value;
            if (!string.IsNullOrWhiteSpace(destination))
            {
                Destination = new Uri(destination);
            }

            var assertionConsumerServiceUrl = xml.Attribute("AssertionConsumerServiceURL")?.Value;
            if (!string.IsNullOrWhiteSpace(assertionConsumerServiceUrl))
            {
                AssertionConsumerServiceUrl = new Uri(assertionConsumerServiceUrl);
            }

            // int.Parse throws FormatException for non-numeric text and OverflowException for
            // values beyond Int32.
            var assertionConsumerServiceIndex = xml.Attribute("AssertionConsumerServiceIndex")?.Value;
            if (!string.IsNullOrWhiteSpace(assertionConsumerServiceIndex))
            {
                AssertionConsumerServiceIndex = int.Parse(assertionConsumerServiceIndex);
            }

            // Issuer is found by local name here, unlike in Saml2Response, which requires the
            // assertion namespace.
            var issuer = xml.Elements().FirstOrDefault(x => x.Name.LocalName == "Issuer")?.Value;
            if (!string.IsNullOrWhiteSpace(issuer))
            {
                Issuer = new EntityId(issuer);
            }

            // NameID is read only when its text is non-blank. A non-blank Format must then be an
            // absolute URI, and SPNameQualifier is copied when non-blank.
            var nameId = xml.Elements().FirstOrDefault(x => x.Name.LocalName == "NameID");
            if (!string.IsNullOrWhiteSpace(nameId?.Value))
            {
                NameId = new Saml2NameIdentifier(nameId.Value);

                var nameIdFormat = nameId.Attribute("Format");
                if (!string.IsNullOrWhiteSpace(nameIdFormat?.Value))
                {
                    NameId.Format = new Uri(nameIdFormat.Value);
                }

                var spNameQualifier = nameId.Attribute("SPNameQualifier");
                if (!string.IsNullOrWhiteSpace(spNameQualifier?.Value))
                {
                    NameId.SPNameQualifier = spNameQualifier.Value;
                }
            }

            // Only the Format attribute of NameIDPolicy is kept; a policy element without Format
            // leaves NameIdFormat null.
            var nameIdPolicy = xml.Elements().FirstOrDefault(x => x.Name.LocalName == "NameIDPolicy");

            if (nameIdPolicy != null)
            {
                NameIdFormat = nameIdPolicy.Attribute("Format")?.Value;
            }
        }

        #region Public Properties

        /// <summary>
        /// Gets the value of AssertionConsumerServiceIndex.
        /// </summary>
        public int? AssertionConsumerServiceIndex { get; set; }

        /// <summary>
        /// Gets the value of AssertionConsumerServiceURL.
        /// </summary>
        public Uri AssertionConsumerServiceUrl { get; set; }

        /// <summary>
        /// Gets the value of ProtocolBinding.
        /// </summary>
        public string ProtocolBinding { get; set; }

        /// <summary>
        /// Gets the value of NameId.
        /// </summary>
        public Saml2NameIdentifier NameId { get; set; }

        /// <summary>
        /// Gets the value of NameIDPolicy Format.
        /// </summary>
        public string NameIdFormat { get; set; }

        /// <summary>
        /// Gets the value of SessionIndex.
        /// </summary>
        public string SessionIndex { get; set; }

        /// <summary>
        /// Gets the value of ForceAuthentication.
        /// </summary>
        public bool ForceAuthentication { get; set; }

        /// <summary>
        /// Gets the value of NotOnOrAfter.
        /// </summary>
        public string NotOnOrAfter { get; set; }

        /// <summary>
        /// Gets the value of Reason.
        /// </summary>
        public string Reason { get; set; }
        #endregion // Public Properties

        /// <summary>
        /// Parses with default options, so insignificant whitespace is not kept, unlike
        /// Saml2Response.ParseXml.
        /// </summary>
        private static XElement ParseXml(string xml)
        {
            return XDocument.Parse(xml).Root;
        }

        /// <summary>
        /// Adds request-specific attributes and a NameID child to the base element, then copies the
        /// tree into an XmlDocument and returns its root element.
        /// </summary>
        public XmlElement ToXml()
        {
            var element = ToXElement();

            element.AddAttributeIfNotNull("AssertionConsumerServiceURL", AssertionConsumerServiceUrl);
            element.AddAttributeIfNotNull("AssertionConsumerServiceIndex", AssertionConsumerServiceIndex);
            element.AddAttributeIfNotNull("ProtocolBinding", ProtocolBinding);
            element.AddAttributeIfNotNull("NotOnOrAfter", NotOnOrAfter);
            element.AddAttributeIfNotNull("Reason", Reason);

            // ForceAuthn is written only when true; false is expressed by leaving the attribute
            // out.
            if (ForceAuthentication)
            {
                element.AddAttributeIfNotNull("ForceAuthn", "true");
            }

            // NameID goes in the assertion namespace. Its qualifier and format attributes are
            // attached only when an element comes back from the add call.
            var nameId = element.AddElementIfNotNull(SamlConstants.NameSpaces.Assertion + "NameID", NameId?.Value);

            if (nameId != null)
            {
                nameId.AddAttributeIfNotNull("SPNameQualifier", NameId?.SPNameQualifier);
                nameId.AddAttributeIfNotNull("Format", NameId?.Format);
            }

            // Loading through an XmlReader turns the LINQ to XML tree into a DOM document, whose
            // root is returned.
            var xmlDocument = XmlExtensions.Create();

            using (var xmlReader = element.CreateReader())
            {
                xmlDocument.Load(xmlReader);
            }

            return xmlDocument.DocumentElement;
        }
    }
}

/*
 * Models a SAML 2.0 response. The XML constructors read a received response's ID, version,
 * destination, InResponseTo, Issuer and top status code, plus any plain or encrypted assertion.
 * ToXml builds an outgoing response from the base header, InResponseTo, Status and the Assertion
 * object. Assertions found while parsing are kept as standalone XmlElement copies, and parsing
 * does not fill the Assertion or Identity properties. The parameterless constructor gives a new
 * response a fresh underscore-prefixed ID and version 2.0.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Xml;
using System.Xml.Linq;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.IdentityModel.Metadata;
using IdentityServer4.Saml.Extensions;

namespace IdentityServer4.Saml.Models
{
    /// <summary>
    /// Models a SAML 2.0 response.
    /// </summary>
    public class Saml2Response : Saml2Message
    {
        /// <summary>
        /// Creates an instance of <see cref="Saml2Response"/>.
        /// </summary>
        public Saml2Response()
        {
            // Uses the same ID scheme as Saml2Request: an underscore plus 32 hex digits, which
            // keeps the ID a valid XML name.
            Id = new Saml2Id($"_{Guid.NewGuid():N}");
            Version = "2.0";
        }

        /// <summary>
        /// Creates an instance of <see cref="Saml2Response"/> from its XML.
        /// </summary>
        public Saml2Response(string request) : this(ParseXml(request))
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
        }

        /// <summary>
        /// Creates an instance of <see cref="Saml2Response"/> from its XML.
        /// </summary>
        public Saml2Response(XElement xml)
        {
            if (xml == null)
            {
                throw new ArgumentNullException(nameof(xml));
            }

            // The namespace and version checks match Saml2Request, throwing XmlException for a
            // foreign namespace or for any version other than 2.0.
            if (xml.Name.Namespace != "urn:oasis:names:tc:SAML:2.0:protocol")
            {
                throw new XmlException("Invalid SAMLResponse namespace");
            }

            if (xml.Attribute("Version")?.Value != "2.0")
            {
                throw new XmlException("Unsupported SAML Version");
            }

            Type = xml.Name.LocalName;
            // A missing ID throws InvalidOperationException.
            Id = new Saml2Id(xml.Attribute("ID")?.Value ?? throw new InvalidOperationException());
            Version = xml.Attribute("Version")?.Value;
            IssueInstant = xml.Attribute("IssueInstant")?.Value;

            var destination = xml.Attribute("Destination")?.Value;
            if (!string.IsNullOrWhiteSpace(destination))
            {
                Destination = new Uri(destination);
            }

            var inResponseTo = xml.Attribute("InResponseTo")?.Value;
            if (!string.IsNullOrWhiteSpace(inResponseTo))
            {
                InResponseTo = new Saml2Id(inResponseTo);
            }

            // Unlike the request parser, Issuer, Status and the assertions are looked up by full
            // name, so elements in other namespaces are ignored.
            var issuer = xml.Element(SamlConstants.NameSpaces.Assertion + "Issuer")?.Value;
            if (!string.IsNullOrWhiteSpace(issuer))
            {
                Issuer = new EntityId(issuer);
            }

            // Only the top-level StatusCode Value is kept, and nested status codes are not read. A
            // break anywhere in the element chain leaves Status null.
            var status = xml.Element(SamlConstants.NameSpaces.Protocol + "Status")?.Element(SamlConstants.NameSpaces.Protocol + "StatusCode")?.Attribute("Value")?.Value;
            if (!string.IsNullOrWhiteSpace(status))
            {
                Status = status;
            }

            // Writing without formatting, after ParseXml has kept the original whitespace, leaves
            // the assertion's content unchanged. A whitespace change would alter the canonical
            // form that an XML signature over the assertion is computed on.
            var assertionXml = xml.Element(SamlConstants.NameSpaces.Assertion + "Assertion");
            if (assertionXml != null)
            {
                var assertionDocument = XmlExtensions.Create();
                assertionDocument.LoadXml(assertionXml.ToString(SaveOptions.DisableFormatting));
                AssertionXml = assertionDocument.DocumentElement;
            }

            // An encrypted assertion is copied the same way and stays encrypted.
            var encryptedAssertionXml = xml.Element(SamlConstants.NameSpaces.Assertion + "EncryptedAssertion");
            if (encryptedAssertionXml != null)
            {
                var encryptedAssertionDocument = XmlExtensions.Create();
                encryptedAssertionDocument.LoadXml(encryptedAssertionXml.ToString(SaveOptions.DisableFormatting));
                EncryptedAssertionXml = encryptedAssertionDocument.DocumentElement;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the ID of the SAML 2.0 Response that this Response was generated in response to.
        /// </summary>
        /// <value>Saml2Id</value>
        public Saml2Id InResponseTo { get; set; }

        /// <summary>
        /// Gets or sets the status of the response.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Returns <see cref="Saml2Assertion"/>
        /// </summary>
        public Saml2Assertion Assertion { get; set; }

        /// <summary>
        /// Returns <see cref="ClaimsIdentity"/>
        /// </summary>
        public ClaimsIdentity Identity { get; set; }

        /// <summary>
        /// Returns <see cref="XmlElement"/>
        /// </summary>
        public XmlElement AssertionXml { get; set; }

        /// <summary>
        /// Returns <see cref="XmlElement"/>
        /// </summary>
        public XmlElement EncryptedAssertionXml { get; set; }

        /// <summary>
        /// Whitespace is preserved so that assertion content is not altered before it is copied
        /// out.
        /// </summary>
        private static XElement ParseXml(string xml)
        {
            return XDocument.Parse(xml, LoadOptions.PreserveWhitespace).Root;
        }

        /// <summary>
        /// Status must be non-null here, because the XAttribute constructor throws
        /// ArgumentNullException on a null value.
        /// </summary>
        public XmlElement ToXml()
        {
            var element = ToXElement();

            element.AddAttributeIfNotNull("InResponseTo", InResponseTo?.Value);

            element.Add(
                new XElement(SamlConstants.NameSpaces.Protocol + "Status",
                    new XElement(SamlConstants.NameSpaces.Protocol + "StatusCode",
                        new XAttribute("Value", Status))));

            // Only the Assertion object is serialized; AssertionXml and EncryptedAssertionXml play
            // no part in the output.
            if (Assertion != null)
            {
                element.Add(Assertion.ToXml());
            }

            // As in Saml2Request, the tree is loaded into a DOM document so that the caller gets
            // an XmlElement.
            var xmlDocument = XmlExtensions.Create();

            using (var xmlReader = element.CreateReader())
            {
                xmlDocument.Load(xmlReader);
            }

            return xmlDocument.DocumentElement;
        }
    }
}

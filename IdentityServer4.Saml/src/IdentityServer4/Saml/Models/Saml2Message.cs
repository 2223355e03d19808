/*
 * Base for SAML 2.0 protocol messages, holding the header fields that requests and responses
 * share. ToXElement builds the root element from those fields, and the subclasses' ToXml methods
 * then add their own attributes and children to it.
 */
using System;
using System.Xml.Linq;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.IdentityModel.Metadata;
using IdentityServer4.Saml.Extensions;

namespace IdentityServer4.Saml.Models
{
    /// <summary>
    /// Represents a SAML2 message.
    /// </summary>
    public abstract class Saml2Message
    {
#pragma warning disable 1591 // Missing xmldoc
        public Saml2Id Id { get; set; }
        
        public string Type { get; set; }

        public string Version { get; set; }

        public EntityId Issuer { get; set; }

        public string IssueInstant { get; set; }

        public Uri Destination { get; set; }
#pragma warning restore 1591 // Missing xmldoc

        /// <summary>
        /// Serializes the message to XML.
        /// </summary>
        /// <returns></returns>
        protected XElement ToXElement()
        {
            // Type becomes the local name of the root element in the protocol namespace, so it
            // must be set before serializing.
            var element = new XElement(SamlConstants.NameSpaces.Protocol + Type);

            // Declares the saml2p and saml2 prefixes on the root, so descendants in these
            // namespaces can reuse them.
            element.Add(new XAttribute(XNamespace.Xmlns + "saml2p", "urn:oasis:names:tc:SAML:2.0:protocol"));
            element.Add(new XAttribute(XNamespace.Xmlns + "saml2", "urn:oasis:names:tc:SAML:2.0:assertion"));

            // Each header value goes through AddAttributeIfNotNull, so an unset Version,
            // IssueInstant or Destination is meant to produce no attribute.
            element.AddAttributeIfNotNull("ID", Id.Value);
            element.AddAttributeIfNotNull("Version", Version);
            element.AddAttributeIfNotNull("IssueInstant", IssueInstant);
            element.AddAttributeIfNotNull("Destination", Destination);

            // Issuer becomes a child element, and only when an entity ID is present.
            element.AddElementIfNotNull(SamlConstants.NameSpaces.Assertion + "Issuer", Issuer?.Id);

            return element;
        }
    }
}

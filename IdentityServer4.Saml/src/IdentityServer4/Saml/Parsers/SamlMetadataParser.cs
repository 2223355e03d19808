/*
 * Turns an identity provider's SAML metadata XML into IdpOptions. Parse first passes the raw text
 * to the injected signature validator. It then strips every namespace so later lookups can use
 * bare local names, keeps the IDPSSODescriptor elements that list SAML 2.0, and reads the entity
 * ID, sign-on and logout endpoints and one signing certificate from them. ValidateParsedMetadata
 * runs last and reports all missing values together in one AggregateException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Org.BouncyCastle.Utilities.Encoders;
using Cydetra.AspNetCore.Authentication.Saml2p;
using IdentityServer4.Saml.Exceptions;
using IdentityServer4.Saml.Parsers.Interfaces;
using Microsoft.IdentityModel.Logging;

namespace IdentityServer4.Saml.Parsers
{
    public class SamlMetadataParser : ISamlMetadataParser
    {
        private readonly ISamlMetadataSignatureValidator samlMetadataSignatureValidator;

        public SamlMetadataParser(ISamlMetadataSignatureValidator samlMetadataSignatureValidator)
        {
            this.samlMetadataSignatureValidator = samlMetadataSignatureValidator;
        }

        public IdpOptions Parse(string metadataXml)
        {
            var idpOptions = new IdpOptions();

            LogHelper.LogInformation("Parsing SAML metadata");

            // Must run before RemoveAllNamespaces, which rewrites the element and attribute names
            // that a signature covers.
            samlMetadataSignatureValidator.Validate(metadataXml);

            // The entity ID is read from the root element, so the root must itself carry entityID,
            // or validation reports it missing.
            var metadataDocument = RemoveAllNamespaces(XElement.Parse(metadataXml));
            var descriptors = GetIdpSsoDescriptors(metadataDocument);

            idpOptions.EntityId = GetEntityId(metadataDocument);
            idpOptions.SingleSignOnEndpoint = GetServiceEndpoint(descriptors, "SingleSignOnService");
            idpOptions.SingleLogoutEndpoint = GetServiceEndpoint(descriptors, "SingleLogoutService");
            // Only one certificate is taken. If none is found the list holds a single null, which
            // ValidateParsedMetadata detects through FirstOrDefault.
            idpOptions.SigningCertificates = new List<X509Certificate2> { GetX509Certificate(descriptors) };

            ValidateParsedMetadata(idpOptions);

            return idpOptions;
        }

        /// <summary>
        /// Renames each element to its local name and rebuilds its attributes without prefixes,
        /// dropping xmlns declarations. The tree is changed in place and also returned. Two
        /// attributes with the same local name in different namespaces would clash, and
        /// ReplaceAttributes would throw.
        /// </summary>
        private XElement RemoveAllNamespaces(XElement document)
        {
            foreach (XElement element in document.DescendantsAndSelf())
            {
                element.Name = element.Name.LocalName;

                element.ReplaceAttributes(
                    from xa in element.Attributes()
                    where !xa.IsNamespaceDeclaration
                    select new XAttribute(xa.Name.LocalName, xa.Value));
            }

            return document;
        }

        private string GetEntityId(XElement metadataDocument)
        {
            return metadataDocument.Attribute("entityID")?.Value;
        }

        private IEnumerable<XElement> GetIdpSsoDescriptors(XElement metadataDocument)
        {
            // Metadata with no IDPSSODescriptor at all fails with a logged
            // SamlXmlParsingException.
            var ssoDescriptors = metadataDocument.Descendants("IDPSSODescriptor");

            if (ssoDescriptors == null || !ssoDescriptors.Any())
            {
                throw LogHelper.LogException<SamlXmlParsingException>(
                    "No IDPSSODescriptor elements were found in the metadata document");
            }

            // protocolSupportEnumeration may list several protocols, so a substring test keeps any
            // descriptor that includes SAML 2.0. A descriptor without the attribute is dropped.
            // The filtered query is lazy and is evaluated again by each later search over it.
            ssoDescriptors = ssoDescriptors.Where(x =>
                x.Attribute("protocolSupportEnumeration")?.Value.Contains("urn:oasis:names:tc:SAML:2.0:protocol") ?? false);

            if (ssoDescriptors == null || !ssoDescriptors.Any())
            {
                throw LogHelper.LogException<SamlXmlParsingException>(
                    "IDPSSODescriptor must include a ProtocolSupportEnumeration value of urn:oasis:names:tc:SAML:2.0:protocol");
            }

            return ssoDescriptors;
        }

        /// <summary>
        /// Takes the first KeyDescriptor, across all kept descriptors, whose use is signing or
        /// absent. It then decodes that descriptor's first X509Certificate text from Base64.
        /// </summary>
        private X509Certificate2 GetX509Certificate(IEnumerable<XElement> idpSsoDescriptors)
        {
            X509Certificate2 x509Certificate = null;
            var encodedCertificate = idpSsoDescriptors.Descendants("KeyDescriptor")
                .FirstOrDefault(x => (x.Attribute("use")?.Value ?? "signing") == "signing")?.Descendants("X509Certificate").FirstOrDefault()?.Value;

            // A missing or empty certificate yields null rather than an exception, leaving the
            // error to ValidateParsedMetadata; bytes that do not form a certificate make the
            // X509Certificate2 constructor throw.
            if (!string.IsNullOrEmpty(encodedCertificate))
            {
                x509Certificate = new X509Certificate2(Base64.Decode(encodedCertificate));
            }

            return x509Certificate;
        }

        /// <summary>
        /// Chooses among all matching service elements: the first isDefault="true" element, else
        /// the first HTTP-POST one, else the first HTTP-Redirect one; other bindings alone give
        /// null. Example: a Redirect element followed by a POST element, neither marked default,
        /// yields the POST element.
        /// </summary>
        private SamlEndpoint GetServiceEndpoint(IEnumerable<XElement> idpSsoDescriptors, string serviceElementName)
        {
            XElement service = null;
            SamlEndpoint serviceEndpoint = null;
            var bindingType = SamlBindingTypes.HttpPost;
            var elements = idpSsoDescriptors.Descendants(serviceElementName).ToList();

            if (elements.Any(x => x.Attribute("isDefault")?.Value == "true"))
            {
                service = elements.First(x => x.Attribute("isDefault")?.Value == "true");
                // Any binding other than HTTP-POST on the default element is mapped to
                // HttpRedirect.
                bindingType = service?.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST"
                    ? SamlBindingTypes.HttpPost
                    : SamlBindingTypes.HttpRedirect;
            }
            else if (elements.Any(x => x.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST"))
            {
                service = elements.First(x => x.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST");
                bindingType = SamlBindingTypes.HttpPost;
            }
            else if (elements.Any(x => x.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect"))
            {
                service = elements.First(x => x.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect");
                bindingType = SamlBindingTypes.HttpRedirect;
            }

            if (service != null)
            {
                // Location is passed through as found.
                serviceEndpoint = new SamlEndpoint(service.Attribute("Location")?.Value, bindingType);
            }

            return serviceEndpoint;
        }

        /// <summary>
        /// Collects one exception per missing value so that a single failure lists every problem.
        /// Metadata lacking both an entity ID and a logout service yields an AggregateException
        /// holding two SamlXmlParsingExceptions.
        /// </summary>
        private void ValidateParsedMetadata(IdpOptions options)
        {
            var exceptions = new List<Exception>();

            if (string.IsNullOrEmpty(options.EntityId))
            {
                exceptions.Add(new SamlXmlParsingException("Unable to parse a value for EntityId from the metadata document"));
            }

            if (options.SingleSignOnEndpoint == null)
            {
                exceptions.Add(new SamlXmlParsingException("Unable to parse a value for SingleSignOnEndpoint from the metadata document"));
            }

            // Single logout is required as well as single sign-on, so metadata without a
            // SingleLogoutService in the POST or Redirect binding fails here.
            if (options.SingleLogoutEndpoint == null)
            {
                exceptions.Add(new SamlXmlParsingException("Unable to parse a value for SingleLogoutEndpoint from the metadata document"));
            }

            if (options.SigningCertificates?.FirstOrDefault() == null)
            {
                exceptions.Add(new SamlXmlParsingException("Unable to parse a value for SigningCertificate from the metadata document"));
            }

            if (exceptions.Any())
            {
                throw LogHelper.LogExceptionMessage(new AggregateException(
                    "One or more values could not be parsed from the metadata document. See inner exceptions for details.", exceptions));
            }
        }
    }
}

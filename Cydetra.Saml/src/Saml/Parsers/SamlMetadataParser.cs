using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.Saml.Exceptions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Cydetra.Saml.Parsers;

/// <summary>
///     Defines a service that can parse values from SAML metadata XML
/// </summary>
public class SamlMetadataParser : ISamlMetadataParser
{
    private readonly ISamlMetadataSignatureValidator samlMetadataSignatureValidator;

    /// <summary>
    ///     Initializes a new instance of the <see cref="SamlMetadataParser" /> class
    /// </summary>
    /// <param name="samlMetadataSignatureValidator">Validates the SAML metadata signature</param>
    public SamlMetadataParser(ISamlMetadataSignatureValidator samlMetadataSignatureValidator)
    {
        this.samlMetadataSignatureValidator = samlMetadataSignatureValidator;
    }

    /// <summary>
    ///     Parses IdP configuration values from SAML metadata XML
    /// </summary>
    /// <param name="metadataXml">The SAML <b>EntityDescriptor</b> service metdata XML</param>
    /// <param name="requireValidMetadataSignature">
    ///     If true, and the metdata is not null or empty, throws an exceptions unless the metadata signature can be
    ///     verified
    /// </param>
    /// <returns>An <see cref="IdpOptions" /> with the parsed values</returns>
    public async Task<IdpOptions> Parse(string metadataXml, bool requireValidMetadataSignature)
    {
        var options = new IdpOptions();

        Microsoft.IdentityModel.Logging.LogHelper.LogInformation("Parsing SAML metadata");
        // Runs on the original string, before RemoveAllNamespaces renames elements. When
        // requireValidMetadataSignature is false, signature problems are only logged and parsing
        // goes on.
        await samlMetadataSignatureValidator.Validate(metadataXml, requireValidMetadataSignature);

        var metadataDocument = ParseMetadataDocument(metadataXml);
        // A plain-string name comparison works only because namespaces have already been stripped.
        // An EntitiesDescriptor must wrap exactly one EntityDescriptor.
        if (metadataDocument.Name == "EntitiesDescriptor")
        {
            // Descendants counts EntityDescriptors at any depth, not just direct children.
            var entityDescriptors = metadataDocument.Descendants("EntityDescriptor").ToList();
            if (entityDescriptors.Count == 0)
            {
                throw new SamlNotSupportedException("Metadata document does not contain an EntityDescriptor");
            }

            if (entityDescriptors.Count > 1)
            {
                throw new SamlNotSupportedException("Multiple EntityDescriptors are not supported");
            }

            metadataDocument = entityDescriptors.First();
        }

        // Throws before any endpoint is read if no SAML 2.0 IDPSSODescriptor exists.
        var idpSsoDescriptors = GetIdpSsoDescriptors(metadataDocument).ToList();

        // Read from the root in use, which may be the EntityDescriptor unwrapped above.
        options.EntityId = GetEntityId(metadataDocument);
        options.SingleSignOnEndpoint = GetServiceEndpoint(idpSsoDescriptors, "SingleSignOnService");
        options.SingleLogoutEndpoint = GetServiceEndpoint(idpSsoDescriptors, "SingleLogoutService");
        options.ArtifactResolutionEndpoint = GetServiceEndpoint(idpSsoDescriptors, "ArtifactResolutionService");
        // Takes only keys with use="signing" plus keys with no use attribute, so "encryption" keys
        // are left out. ToList forces certificate loading here.
        options.SigningCertificates = GetX509Certificates(idpSsoDescriptors, "signing").ToList();

        // Missing EntityId, SSO endpoint or signing certificates all fail here. Logout and
        // artifact endpoints may stay null.
        ValidateParsedMetadata(options);

        return options;
    }

    /// <summary>
    ///     Parses metadata XML and returns a new <see cref="XElement" /> representing the underlying document.
    /// </summary>
    /// <param name="metadataXml">The metadata XML document to parse.</param>
    /// <returns>An <see cref="XElement" /> representing the metadata XML.</returns>
    /// <remarks>
    ///     Override allows derived classes to provide alternative parsing routines
    ///     based on custom metadata structure schemas.
    /// </remarks>
    protected virtual XElement ParseMetadataDocument(string metadataXml)
    {
        // Later lookups use bare names such as "IDPSSODescriptor", which match only after
        // namespaces are removed.
        return RemoveAllNamespaces(XElement.Parse(metadataXml));
    }

    /// <summary>
    ///     Removes XML namespace declarations from the specified <see cref="XElement" />
    /// </summary>
    /// <param name="document">The <see cref="XElement" /> to remove namespace declarations from</param>
    /// <returns>A copy of the <see cref="XElement" /> without namespace declarations</returns>
    protected virtual XElement RemoveAllNamespaces(XElement document)
    {
        // Changes the given element in place and returns the same instance.
        foreach (var element in document.DescendantsAndSelf())
        {
            element.Name = element.Name.LocalName;
            // Namespace declarations are dropped. Attributes that share a local name once prefixes
            // go (e.g. "x:Id" and "Id") collapse to the first one's value, since an element cannot
            // hold two attributes with one name.
            element.ReplaceAttributes(element.Attributes().Where(xa => !xa.IsNamespaceDeclaration).GroupBy(xa => xa.Name.LocalName).Select(g => new XAttribute(g.Key, g.First().Value)));
        }

        return document;
    }

    /// <summary>
    ///     Returns the entityId from the underlying metadata document
    /// </summary>
    /// <param name="metadataDocument">An <see cref="XElement" /> representing the metadata document being parsed</param>
    /// <returns>The entityId value from the metadata document or null.</returns>
    private string GetEntityId(XElement metadataDocument)
    {
        var entityId = metadataDocument.Attribute("entityID")?.Value;

        return entityId;
    }

    /// <summary>
    ///     Returns the IDPSSODescriptor element(s) from the metadata
    /// </summary>
    /// <param name="metadataDocument">An <see cref="XElement" /> representing the metadata document being parsed</param>
    /// <returns>An enumerable of <see cref="XElement" /> representing the IDPSSODescriptor element(s)</returns>
    private IEnumerable<XElement> GetIdpSsoDescriptors(XElement metadataDocument)
    {
        // Searches the whole tree, so descriptors at any depth count.
        var idpSsoDescriptors = metadataDocument.Descendants("IDPSSODescriptor").ToList();
        if (idpSsoDescriptors == null || !idpSsoDescriptors.Any())
            throw Microsoft.IdentityModel.Logging.LogHelper.LogException<SamlXmlParsingException>("No IDPSSODescriptor elements were found in the metadata document");

        // Contains is a substring test on the space-separated list, so a value naming several
        // protocols still matches. A missing attribute excludes the descriptor.
        idpSsoDescriptors = idpSsoDescriptors.Where(x => x.Attribute("protocolSupportEnumeration")?.Value.Contains("urn:oasis:names:tc:SAML:2.0:protocol") ?? false).ToList();
        if (idpSsoDescriptors == null || !idpSsoDescriptors.Any())
            throw Microsoft.IdentityModel.Logging.LogHelper.LogException<SamlXmlParsingException>("IDPSSODescriptor must include a ProtocolSupportEnumeration value of urn:oasis:names:tc:SAML:2.0:protocol");

        return idpSsoDescriptors;
    }

    /// <summary>
    ///     Returns X509 certificates from the metadata document's idpSsoDescriptor element(s), based on the specified <b>use</b>
    ///     attribute value
    /// </summary>
    /// <param name="idpSsoDescriptors">A collection of <see cref="XElement" />s for the idpSsoDescriptor element(s)</param>
    /// <param name="use">The value of the <b>use</b> attribute to use when processing the KeyDescriptor elements</param>
    /// <returns>A collection of values parsed from the underlying metadata document</returns>
    private IEnumerable<X509Certificate2> GetX509Certificates(IEnumerable<XElement> idpSsoDescriptors, string use)
    {
        // Keys from every remaining descriptor are pooled. Those with use="signing" come first,
        // followed by those with no use attribute.
        var x509CertificateElements = idpSsoDescriptors.Descendants("KeyDescriptor")
            .Where(x => x.Attribute("use")?.Value == use)?.Descendants("X509Certificate")
            .ToList();

        // Older metadata documents did not include a use attribute.
        // In that case, use everything as long as its signing or both signing and encryption
        x509CertificateElements.AddRange(idpSsoDescriptors.Descendants("KeyDescriptor").Where(x => x.Attribute("use")?.Value == null)?.Descendants("X509Certificate"));

        // Lazy: decoding and loading happen on enumeration. A malformed base64 value throws
        // FormatException at that point.
        return x509CertificateElements.Select(x => X509CertificateLoader.LoadCertificate(Convert.FromBase64String(x.Value)));
    }

    /// <summary>
    ///     Returns a service endpoint from the specified metadata element name, given specific preference rules when multiple
    ///     are defined
    /// </summary>
    /// <param name="idpSsoDescriptors">A collection of <see cref="XElement" />s for the idpSsoDescriptor element(s)</param>
    /// <param name="serviceElementName">
    ///     The name of the service endpoint element to search for. CASE SENSITIVE. Valid values
    ///     include:
    ///     <b>SingleSignOnService</b>, <b>SingleLogoutService</b> and <b>ArtifactResolutionService</b>
    /// </param>
    /// <returns>A new <see cref="SamlEndpoint" />based on the parsed metadata or null.</returns>
    protected virtual SamlEndpoint GetServiceEndpoint(IEnumerable<XElement> idpSsoDescriptors, string serviceElementName)
    {
        XElement serviceElement = null;
        SamlEndpoint endpoint = null;

        // Used only if an element is found; otherwise the result is null.
        var bindingType = SamlBindingTypes.HttpPost;
        // Elements from all descriptors are pooled, and within each rule the first in document
        // order wins.
        var services = idpSsoDescriptors.Descendants(serviceElementName).ToList();
        // Preference order is isDefault first, then POST, Redirect, Artifact, SOAP. The comparison
        // is exact, so "True" or "1" does not count as default. Example: Redirect and POST listed
        // with no default gives POST.
        if (services.Any(x => x.Attribute("isDefault")?.Value == "true"))
        {
            // Favor isDefault if present
            serviceElement = services.First(x => x.Attribute("isDefault")?.Value == "true");
            // Only this branch can meet an unknown Binding, which makes GetBindingType throw
            // ArgumentException.
            bindingType = GetBindingType(serviceElement?.Attribute("Binding")?.Value);
        }
        else if (services.Any(x => x.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST"))
        {
            // else favor HTTP POST binding
            serviceElement = services.First(x => x.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST");
            bindingType = SamlBindingTypes.HttpPost;
        }
        else if (services.Any(x => x.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect"))
        {
            // else favor HTTP Redirect
            serviceElement = services.First(x => x.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect");
            bindingType = SamlBindingTypes.HttpRedirect;
        }
        else if (services.Any(x => x.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact"))
        {
            // else favor HTTP Artifact
            serviceElement = services.First(x => x.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact");
            bindingType = SamlBindingTypes.HttpArtifact;
        }
        else if (services.Any(x => x.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:SOAP"))
        {
            // else favor SOAP
            serviceElement = services.First(x => x.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:SOAP");
            bindingType = SamlBindingTypes.Soap;
        }

        // If only unknown bindings are listed, no element is chosen and null is returned. For
        // SingleSignOnService that then fails ValidateParsedMetadata.
        if (serviceElement != null)
        {
            // A missing Location passes null through to SamlEndpoint.
            endpoint = new SamlEndpoint(serviceElement.Attribute("Location")?.Value, bindingType);
        }

        return endpoint;
    }

    /// <summary>
    ///     Validates that parsed metdata is valid and returns an <see cref="AggregateException" /> of all encountered exceptions
    ///     otherwise
    /// </summary>
    /// <param name="options">The options to validate</param>
    private void ValidateParsedMetadata(IdpOptions options)
    {
        // Collects every failure so a single AggregateException reports them all.
        var errors = new List<Exception>();

        if (string.IsNullOrEmpty(options.EntityId))
            errors.Add(new SamlXmlParsingException("Unable to parse a value for EntityId from the metadata document"));

        if (options.SingleSignOnEndpoint == null)
            errors.Add(new SamlXmlParsingException("Unable to parse a value for SingleSignOnEndpoint from the metadata document"));

        if (!options.SigningCertificates.Any())
            errors.Add(new SamlXmlParsingException("Unable to parse a value for SigningCertificates from the metadata document"));

        if (errors.Any())
            throw Microsoft.IdentityModel.Logging.LogHelper.LogExceptionMessage(new AggregateException("One or more values could not be parsed from the metadata document. See inner exceptions for details.", errors));
    }

    /// <summary>
    ///     Converts XML binding values into <see cref="SamlBindingTypes" />
    /// </summary>
    /// <param name="elementBindingType">The XML element value from the SAML metdata</param>
    /// <returns>The <see cref="SamlBindingTypes" /> value that corresponds to the specified value</returns>
    internal SamlBindingTypes GetBindingType(string elementBindingType)
    {
        SamlBindingTypes bindingType;

        // Exact, case-sensitive match. Null or any other URI throws.
        switch (elementBindingType)
        {
            case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect":
                bindingType = SamlBindingTypes.HttpRedirect;
                break;

            case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST":
                bindingType = SamlBindingTypes.HttpPost;
                break;

            case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact":
                bindingType = SamlBindingTypes.HttpArtifact;
                break;

            case "urn:oasis:names:tc:SAML:2.0:bindings:SOAP":
                bindingType = SamlBindingTypes.Soap;
                break;

            default:
                throw new ArgumentException($"Unsupported binding type '{elementBindingType}'");
        }

        return bindingType;
    }
}

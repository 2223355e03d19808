using System.Globalization;
using System.Xml;
using Microsoft.IdentityModel.Xml;

namespace Cydetra.IdentityModel.Metadata;

/// <summary>
/// Writes SAML 2.0 metadata: an EntityDescriptor with its service provider and identity provider
/// SSO descriptors, keys, endpoints, organization and contacts. Metadata with signing credentials
/// gets an enveloped signature over the whole descriptor.
/// </summary>
public class MetadataSerializer
{
    protected const string MetadataNamespace = "urn:oasis:names:tc:SAML:2.0:metadata";
    private const string Prefix = "md";

    /// <summary>
    /// Only an EntityDescriptor is written. Any other type, and null, throws
    /// MetadataSerializationException.
    /// </summary>
    public void WriteMetadata(XmlWriter writer, MetadataBase metadata)
    {
        ArgumentNullException.ThrowIfNull(writer);
        if (metadata is not EntityDescriptor entityDescriptor)
        {
            throw new MetadataSerializationException($"Unsupported metadata type '{metadata?.GetType().Name}'");
        }

        // The ID stays null for unsigned metadata, so no ID attribute is written.
        string id = null;
        if (entityDescriptor.SigningCredentials != null)
        {
            // The leading underscore keeps the ID a valid xs:ID, which may not start with a digit.
            // It is "_" followed by 32 hex digits.
            id = "_" + Guid.NewGuid().ToString("N");
            // Every later write goes through the signing writer, so the signature covers the whole
            // descriptor.
            writer = new EnvelopedSignatureWriter(writer, entityDescriptor.SigningCredentials, id);
        }

        WriteEntityDescriptor(writer, entityDescriptor, id);
        // Flushes so all buffered output, signature included, reaches the caller's writer before
        // returning.
        writer.Flush();
    }

    protected virtual void WriteEntityDescriptor(XmlWriter writer, EntityDescriptor entityDescriptor, string id)
    {
        // entityID is required by the metadata schema.
        if (string.IsNullOrWhiteSpace(entityDescriptor.EntityId?.Id))
        {
            throw new MetadataSerializationException("EntityDescriptor has no entityID");
        }

        writer.WriteStartElement(Prefix, "EntityDescriptor", MetadataNamespace);
        writer.WriteAttributeString("entityID", entityDescriptor.EntityId.Id);
        writer.WriteAttributeIfPresent("ID", null, id);
        // Attributes must come before the first child element, so the hook runs here.
        WriteCustomAttributes(writer, entityDescriptor);

        // Role descriptors come before Organization and ContactPerson, as the schema orders them.
        foreach (var roleDescriptor in entityDescriptor.RoleDescriptors)
        {
            switch (roleDescriptor)
            {
                case ServiceProviderSingleSignOnDescriptor sp:
                    WriteServiceProviderDescriptor(writer, sp);
                    break;
                case IdentityProviderSingleSignOnDescriptor idp:
                    WriteIdentityProviderDescriptor(writer, idp);
                    break;
                default:
                    // Unknown role descriptor types are rejected, not dropped from the output.
                    throw new MetadataSerializationException($"Unsupported role descriptor '{roleDescriptor.GetType().Name}'");
            }
        }

        WriteOrganization(writer, entityDescriptor.Organization);
        foreach (var contact in entityDescriptor.Contacts)
        {
            WriteContactPerson(writer, contact);
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Hook for attributes of derived descriptor types, written on the descriptor's element.
    /// </summary>
    protected virtual void WriteCustomAttributes<T>(XmlWriter writer, T source)
    {
    }

    private void WriteServiceProviderDescriptor(XmlWriter writer, ServiceProviderSingleSignOnDescriptor descriptor)
    {
        writer.WriteStartElement(Prefix, "SPSSODescriptor", MetadataNamespace);
        // These attributes must precede the children that WriteSingleSignOnDescriptor writes.
        writer.WriteAttributeIfPresent("AuthnRequestsSigned", null, descriptor.AuthenticationRequestsSigned);
        writer.WriteAttributeIfPresent("WantAssertionsSigned", null, descriptor.WantAssertionsSigned);
        WriteSingleSignOnDescriptor(writer, descriptor);
        // AssertionConsumerService elements follow the shared parts, as the SPSSODescriptor schema
        // orders them.
        foreach (var endpoint in descriptor.AssertionConsumerServices.Values)
        {
            WriteEndpoint(writer, "AssertionConsumerService", endpoint);
        }

        writer.WriteEndElement();
    }

    private void WriteIdentityProviderDescriptor(XmlWriter writer, IdentityProviderSingleSignOnDescriptor descriptor)
    {
        writer.WriteStartElement(Prefix, "IDPSSODescriptor", MetadataNamespace);
        writer.WriteAttributeIfPresent("WantAuthnRequestsSigned", null, descriptor.WantAuthenticationRequestsSigned);
        WriteSingleSignOnDescriptor(writer, descriptor);
        // SingleSignOnService elements follow NameIDFormat, as the IDPSSODescriptor schema orders
        // them.
        foreach (var endpoint in descriptor.SingleSignOnServices)
        {
            WriteEndpoint(writer, "SingleSignOnService", endpoint);
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// The parts every SSO descriptor shares, in schema order: keys, artifact resolution and
    /// logout services, name identifier formats.
    /// </summary>
    private void WriteSingleSignOnDescriptor(XmlWriter writer, SingleSignOnDescriptor descriptor)
    {
        // A space-separated list of protocol URIs, written as given. An empty list writes an empty
        // attribute.
        writer.WriteAttributeString("protocolSupportEnumeration", string.Join(" ", descriptor.ProtocolsSupported.Select(x => x.OriginalString)));
        writer.WriteAttributeIfPresent("errorURL", null, descriptor.ErrorUrl);
        // Runs again on the descriptor, before any child element is written.
        WriteCustomAttributes(writer, descriptor);

        foreach (var key in descriptor.Keys)
        {
            WriteKeyDescriptor(writer, key);
        }

        foreach (var endpoint in descriptor.ArtifactResolutionServices.Values)
        {
            WriteEndpoint(writer, "ArtifactResolutionService", endpoint);
        }

        foreach (var endpoint in descriptor.SingleLogoutServices)
        {
            WriteEndpoint(writer, "SingleLogoutService", endpoint);
        }

        foreach (var format in descriptor.NameIdentifierFormats)
        {
            writer.WriteElementString(Prefix, "NameIDFormat", MetadataNamespace, format.OriginalString);
        }
    }

    private static void WriteKeyDescriptor(XmlWriter writer, KeyDescriptor key)
    {
        writer.WriteStartElement(Prefix, "KeyDescriptor", MetadataNamespace);
        if (key.Use != KeyType.Unspecified)
        {
            // Any use other than Signing is written as encryption.
            writer.WriteAttributeString("use", key.Use == KeyType.Signing ? "signing" : "encryption");
        }

        if (key.KeyInfo != null)
        {
            DSigSerializer.Default.WriteKeyInfo(writer, key.KeyInfo);
        }

        foreach (var method in key.EncryptionMethods)
        {
            writer.WriteStartElement(Prefix, "EncryptionMethod", MetadataNamespace);
            writer.WriteAttributeIfPresent("Algorithm", null, method.Algorithm);
            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    private static void WriteEndpoint(XmlWriter writer, string name, ProtocolEndpoint endpoint)
    {
        writer.WriteStartElement(Prefix, name, MetadataNamespace);
        writer.WriteAttributeIfPresent("Binding", null, endpoint.Binding);
        writer.WriteAttributeIfPresent("Location", null, endpoint.Location);
        writer.WriteAttributeIfPresent("ResponseLocation", null, endpoint.ResponseLocation);
        if (endpoint is IndexedEndpoint indexed)
        {
            // index is always written for indexed endpoints, 0 included. isDefault is written only
            // when set.
            writer.WriteAttributeString("index", indexed.Index.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeIfPresent("isDefault", null, indexed.IsDefault);
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// A null organization writes no element.
    /// </summary>
    private static void WriteOrganization(XmlWriter writer, Organization organization)
    {
        if (organization == null)
        {
            return;
        }

        writer.WriteStartElement(Prefix, "Organization", MetadataNamespace);
        foreach (var name in organization.Names)
        {
            WriteLocalized(writer, "OrganizationName", name.Language, name.Name);
        }

        foreach (var name in organization.DisplayNames)
        {
            WriteLocalized(writer, "OrganizationDisplayName", name.Language, name.Name);
        }

        foreach (var url in organization.Urls)
        {
            // A null Uri gives an empty OrganizationURL element.
            WriteLocalized(writer, "OrganizationURL", url.Language, url.Uri?.OriginalString);
        }

        writer.WriteEndElement();
    }

    private static void WriteLocalized(XmlWriter writer, string name, CultureInfo language, string value)
    {
        writer.WriteStartElement(Prefix, name, MetadataNamespace);
        // xml:lang is required on these elements. With no language it falls back to "en".
        writer.WriteAttributeString("xml", "lang", "http://www.w3.org/XML/1998/namespace", language?.Name ?? "en");
        writer.WriteString(value);
        writer.WriteEndElement();
    }

    private static void WriteContactPerson(XmlWriter writer, ContactPerson contact)
    {
        writer.WriteStartElement(Prefix, "ContactPerson", MetadataNamespace);
        // Technical becomes "technical", and Unspecified becomes "other".
        writer.WriteAttributeString("contactType", contact.Type == ContactType.Unspecified ? "other" : contact.Type.ToString().ToLowerInvariant());
        writer.WriteElementIfPresent(Prefix, "Company", MetadataNamespace, contact.Company);
        writer.WriteElementIfPresent(Prefix, "GivenName", MetadataNamespace, contact.GivenName);
        // The schema spells this element SurName.
        writer.WriteElementIfPresent(Prefix, "SurName", MetadataNamespace, contact.Surname);
        foreach (var email in contact.EmailAddresses)
        {
            writer.WriteElementIfPresent(Prefix, "EmailAddress", MetadataNamespace, email);
        }

        foreach (var phone in contact.TelephoneNumbers)
        {
            writer.WriteElementIfPresent(Prefix, "TelephoneNumber", MetadataNamespace, phone);
        }

        writer.WriteEndElement();
    }
}

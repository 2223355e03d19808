/*
 * Builds a SAML entity descriptor from an issuer URI, an optional signing certificate and metadata
 * options, for subclasses to extend. GenerateEntityDescriptor checks its inputs, fills the fields
 * every descriptor gets, then adds each optional part only when the options supply it, so unset
 * options leave the descriptor's own defaults in place.
 */
using System;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Tokens;
using Cydetra.IdentityModel.Metadata;
using Cydetra.IdentityModel.Tokens;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using X509SigningCredentials = Cydetra.IdentityModel.Tokens.X509SigningCredentials;

namespace Cydetra.Saml.Generators;

public abstract class BaseMetadataGenerator
{
    public SamlEntityDescriptor GenerateEntityDescriptor(string issuerUri, X509Certificate2 cert, MetadataOptions metadataOptions)
    {
        // Whitespace-only issuers are rejected as well as null or empty ones, since the value
        // becomes the entity ID.
        if (string.IsNullOrWhiteSpace(issuerUri))
        {
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(issuerUri));
        }

        if (metadataOptions == null)
        {
            throw new ArgumentNullException(nameof(metadataOptions));
        }

        SamlEntityDescriptor entityDescriptor = new SamlEntityDescriptor
        {
            EntityId      = new EntityId(issuerUri),
            CacheDuration = metadataOptions.CacheDuration
        };

        // A null certificate is allowed and simply leaves SigningCredentials unset.
        if (cert != null)
        {
            entityDescriptor.SigningCredentials = new Cydetra.IdentityModel.Tokens.X509SigningCredentials(cert);
        }

        if (!string.IsNullOrWhiteSpace(metadataOptions.Version))
        {
            entityDescriptor.Version = metadataOptions.Version;
        }

        // The interval is counted in seconds from the moment of generation, in UTC; for example
        // 86400 gives a ValidUntil one day after this call.
        if (metadataOptions.ValidUntilInterval.HasValue)
        {
            entityDescriptor.ValidUntil = DateTime.UtcNow.AddSeconds(metadataOptions.ValidUntilInterval.Value);
        }

        if (metadataOptions.OrganizationDetails != null)
        {
            // Name, display name and URL are each added once with the fixed en-GB culture,
            // whatever culture the host runs under.
            entityDescriptor.Organization = new Organization();
            entityDescriptor.Organization.Names.Add(new LocalizedName(metadataOptions.OrganizationDetails.Name, new CultureInfo("en-GB")));
            entityDescriptor.Organization.DisplayNames.Add(new LocalizedName(metadataOptions.OrganizationDetails.DisplayName, new CultureInfo("en-GB")));
            entityDescriptor.Organization.Urls.Add(new LocalizedUri(metadataOptions.OrganizationDetails.Url, new CultureInfo("en-GB")));
        }

        if (metadataOptions.ContactDetails != null)
        {
            foreach (var contact in metadataOptions.ContactDetails)
            {
                ContactPerson contactToAdd = new ContactPerson
                {
                    GivenName  = contact.GivenName,
                    Surname    = contact.Surname,
                    Company    = contact.Company,
                    Type       = contact.Type
                };

                // Email addresses and telephone numbers are copied item by item into the new
                // contact's own collections, so later additions to or removals from the options
                // lists don't reach the descriptor.
                contact.EmailAddresses.ForEach(x => contactToAdd.EmailAddresses.Add(x));
                contact.TelephoneNumbers.ForEach(x => contactToAdd.TelephoneNumbers.Add(x));

                entityDescriptor.Contacts.Add(contactToAdd);
            }
        }

        return entityDescriptor;
    }
}

/*
 * Builds the shared SAML 2.0 entity descriptor that metadata generators start from, and wraps
 * certificates in signing or encryption key descriptors. GenerateEntityDescriptor first rejects a
 * blank issuer and null options. It then sets the entity ID and cache duration. Signing
 * credentials, an expiry, organization details and contacts are added only when the matching input
 * is present. The protected helpers return standalone key descriptors for subclasses to attach,
 * and the descriptor returned here carries no role descriptors of its own.
 */
using System;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Configuration;
using Microsoft.IdentityModel.Xml;
using Cydetra.IdentityModel.Metadata;
using Cydetra.IdentityModel.Tokens;

namespace IdentityServer4.Saml.Generators
{
    /// <summary>
    /// Holds only static members, so subclasses use it as a toolbox rather than carrying state from
    /// it.
    /// </summary>
    public abstract class BaseMetadataGenerator
    {
        public static Saml2EntityDescriptor GenerateEntityDescriptor(string issuerUri, X509Certificate2 cert, MetadataOptions metadataOptions)
        {
            if (string.IsNullOrWhiteSpace(issuerUri))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(issuerUri));
            }

            if(metadataOptions == null)
            {
                throw new ArgumentNullException(nameof(metadataOptions));
            }

            // A null CacheDuration falls back to "PT15M", an ISO 8601 duration of fifteen minutes.
            var descriptor = new Saml2EntityDescriptor()
            {
                EntityId = new EntityId(issuerUri),
                CacheDuration = metadataOptions.CacheDuration ?? "PT15M"
            };

            // With a null certificate no signing credentials are set, so the descriptor stays
            // unsigned.
            if (cert != null)
            {
                descriptor.SigningCredentials = new X509SigningCredentials(cert);
            }

            if (metadataOptions.ValidUntilInterval != null)
            {
                // The expiry is relative to the moment of generation. For example, an interval of
                // 86400 gives a ValidUntil one day after this call, so each regeneration moves it
                // forward.
                descriptor.ValidUntil = DateTime.UtcNow.AddSeconds((double)metadataOptions.ValidUntilInterval);
            }

            if (metadataOptions.OrganizationDetails != null)
            {
                descriptor.Organization = new Organization();
                // All three organization entries are tagged with the fixed en-GB culture, whatever
                // the server or request culture is.
                descriptor.Organization.Names.Add(new LocalizedName(metadataOptions.OrganizationDetails.Name, new CultureInfo("en-GB")));
                descriptor.Organization.DisplayNames.Add(new LocalizedName(metadataOptions.OrganizationDetails.DisplayName, new CultureInfo("en-GB")));
                descriptor.Organization.Urls.Add(new LocalizedUri(metadataOptions.OrganizationDetails.Url, new CultureInfo("en-GB")));
            }

            if (metadataOptions.ContactDetails != null)
            {
                foreach (var contactDetailsToAdd in metadataOptions.ContactDetails)
                {
                    var contactToAdd = new ContactPerson
                    {
                        GivenName = contactDetailsToAdd.GivenName,
                        Surname = contactDetailsToAdd.Surname,
                        Company = contactDetailsToAdd.Company,
                        Type = contactDetailsToAdd.Type,
                    };

                    // Both lists are dereferenced directly with List.ForEach, so each contact must
                    // supply non-null EmailAddresses and TelephoneNumbers.
                    contactDetailsToAdd.EmailAddresses.ForEach(x => { contactToAdd.EmailAddresses.Add(x); });
                    contactDetailsToAdd.TelephoneNumbers.ForEach(x => { contactToAdd.TelephoneNumbers.Add(x); });

                    descriptor.Contacts.Add(contactToAdd);
                }
            }

            return descriptor;
        }

        /// <summary>
        /// Marks the certificate's key for signing only; it does not advertise any algorithms.
        /// </summary>
        protected static KeyDescriptor GetSigningKeyDescriptor(X509Certificate2 certificate)
        {
            return new KeyDescriptor(new KeyInfo(certificate))
            {
                Use = KeyType.Signing
            };
        }

        /// <summary>
        /// Marks the certificate's key for encryption and lists five W3C XML Encryption AES methods
        /// in this order: 256-bit GCM, 256-bit CBC, 192-bit CBC, 128-bit GCM, then 128-bit CBC.
        /// </summary>
        protected static KeyDescriptor GetEncryptionKeyDescriptor(X509Certificate2 certificate)
        {
            return new KeyDescriptor(new KeyInfo(certificate))
            {
                Use = KeyType.Encryption,
                EncryptionMethods =
                {
                    new EncryptionMethod(new Uri("http://www.w3.org/2009/xmlenc11#aes256-gcm")),
                    new EncryptionMethod(new Uri("http://www.w3.org/2001/04/xmlenc#aes256-cbc")),
                    new EncryptionMethod(new Uri("http://www.w3.org/2001/04/xmlenc#aes192-cbc")),
                    new EncryptionMethod(new Uri("http://www.w3.org/2009/xmlenc11#aes128-gcm")),
                    new EncryptionMethod(new Uri("http://www.w3.org/2001/04/xmlenc#aes128-cbc"))
                }
            };
        }
    }
}

using System;
using System.Security.Cryptography.X509Certificates;
using IdentityServer4.Saml;
using Microsoft.AspNetCore.Http;

namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    /// <summary>
    /// Settings that describe this application as a SAML service provider.
    /// </summary>
    public class SpOptions
    {
        /// <summary>
        ///     The metadata path of the service provider
        /// </summary>
        /// <remarks>The default value is "/saml"</remarks>
        public PathString MetadataPath { get; set; } = new PathString("/saml");

        /// <summary>
        ///     The service providers root URL
        /// </summary>
        public string EntityId { get; set; }

        /// <summary>
        ///     Flag indicating service provider should sign authentication requests.
        /// </summary>
        public bool SignAuthenticationRequests { get; set; }

        /// <summary>
        ///     Certificate used to sign service provider requests
        /// </summary>
        public X509Certificate2 SigningCertificate { get; set; }

        /// <summary>
        ///     Certificate used to decrypt response based on public key specified in the IDP Metadata
        /// </summary>
        public X509Certificate2 EncryptionCertificate { get; set; }

        /// <summary>
        /// Called from Saml2pAuthenticationOptions.Validate. An EntityId made only of whitespace
        /// counts as missing.
        /// </summary>
        internal void Validate()
        {
            if (string.IsNullOrWhiteSpace(EntityId))
            {
                throw new ArgumentException(@"ServiceProviderOptions.EntityId must be provided.", nameof(EntityId));
            }

            if (!MetadataPath.HasValue)
            {
                throw new ArgumentException(@"ServiceProviderOptions.MetadataPath must be provided.", nameof(MetadataPath));
            }

            // A signing certificate is required only when requests are signed. Without signing it
            // may stay null.
            if (SignAuthenticationRequests && SigningCertificate == null)
            {
                throw new ArgumentException(@"ServiceProviderOptions.SigningCertificate must be provided to sign requests", nameof(SigningCertificate));
            }

            // The encryption certificate is optional. When given, it must carry a private key
            // because it decrypts responses.
            if (EncryptionCertificate != null && !EncryptionCertificate.HasPrivateKey)
            {
                throw new ArgumentException(@"ServiceProviderOptions.EncryptionCertificate must have a private key", nameof(EncryptionCertificate));
            }
        }
    }
}

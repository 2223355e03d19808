using System;
using System.Security.Cryptography.X509Certificates;
using IdentityServer4.Saml;
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Models;

namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    /// <summary>
    /// Settings that describe the remote identity provider, either set directly or loaded from its
    /// metadata.
    /// </summary>
    public class IdpOptions
    {
        /// <summary>
        ///     The identity provider's root URL
        /// </summary>
        public string EntityId { get; set; }

        /// <summary>
        ///     The identity provider's single sign on endpoint URL
        /// </summary>
        [Obsolete("Please use SingleSignOnEndpoint")]
        public string SsoEndpoint { get; set; }

        /// <summary>
        ///     The identity provider's single sign on endpoint binding type
        /// </summary>
        [Obsolete("Please use SingleSignOnEndpoint")]
        public SamlBindingTypes BindingType { get; set; }

        /// <summary>
        /// An endpoint assigned through SingleSignOnEndpoint takes precedence over the obsolete
        /// SsoEndpoint and BindingType pair.
        /// </summary>
        private SamlEndpoint singleSignOnEndpoint;
        /// <summary>
        ///     The identity provider's single sign on endpoint
        /// </summary>
        public SamlEndpoint SingleSignOnEndpoint
        {
            // With no endpoint assigned, the getter builds one from the obsolete properties. It
            // creates a new SamlEndpoint on every read, and a malformed SsoEndpoint throws from
            // the getter.
            get => string.IsNullOrEmpty(SsoEndpoint)
                ? singleSignOnEndpoint
                : singleSignOnEndpoint ?? new SamlEndpoint(SsoEndpoint, BindingType);
            set => singleSignOnEndpoint = value;
        }

        /// <summary>
        /// The identity provider's single logout endpoint
        /// </summary>
        public SamlEndpoint SingleLogoutEndpoint { get; set; }

        /// <summary>
        ///     The identity provider's X509 signing certificate
        /// </summary>
        public X509Certificate2 SigningCertificate { get; set; }

        /// <summary>
        /// All three fields are required. None of them is optional.
        /// </summary>
        internal void Validate()
        {
            if (string.IsNullOrWhiteSpace(EntityId))
            {
                throw new ArgumentException(@"IdentityProviderOptions.EntityId must be provided.", nameof(EntityId));
            }

            // Reads through the getter, so setting only the obsolete SsoEndpoint satisfies this
            // check.
            if (SingleSignOnEndpoint == null)
            {
                throw new ArgumentException(@"IdentityProviderOptions.SingleSignOnEndpoint must be provided.", nameof(SingleSignOnEndpoint));
            }

            if (SigningCertificate == null)
            {
                throw new ArgumentException(@"IdentityProviderOptions.SigningCertificate must be provided", nameof(SigningCertificate));
            }
        }
    }
}

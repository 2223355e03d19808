using System;
using System.Net.Http;
using IdentityServer4.Saml;
using IdentityServer4.Saml.Configuration;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Protocols;

namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    /// <summary>
    /// Options for the SAML2P remote authentication handler. Validate requires service provider
    /// settings and at least one source of identity provider data: explicit options or a metadata
    /// address.
    /// </summary>
    public class Saml2pAuthenticationOptions : RemoteAuthenticationOptions
    {
        public Saml2pAuthenticationOptions()
        {
            // The identity provider posts responses to this path by default. Validate rejects an
            // empty callback path.
            CallbackPath = new PathString("/saml/acs");
            // SameSite is None so the correlation cookie still travels on the cross-site POST from
            // the identity provider to the callback path. The cookie expires after 15 minutes, so
            // a sign-in that takes longer loses its correlation state.
            CorrelationCookie = new CookieBuilder
            {
                HttpOnly = true,
                SameSite = SameSiteMode.None,
                SecurePolicy = CookieSecurePolicy.SameAsRequest,
                Expiration = TimeSpan.FromMinutes(15)
            };
            // Starts with a plain events instance that callers can attach handlers to.
            Events = new RemoteAuthenticationEvents();
        }

        /// <summary>
        ///     Metadata information about this service provider
        /// </summary>
        public SpOptions ServiceProviderOptions { get; set; }

        /// <summary>
        ///     Metadata information about the identity...provider?
        /// </summary>
        public IdpOptions IdentityProviderOptions { get; set; }

        /// <summary>
        ///     Address to the Identity Provider's SAML metadata document, if a PUSH isn't wanted
        /// </summary>
        public string IdentityProviderMetadataAddress { get; set; }

        /// <summary>
        ///     Internal cache for any data downloaded from the Identity Provider metadata document
        /// </summary>
        public IConfigurationManager<IdpOptions> IdentityProviderConfigurationManager { get; set; }

        /// <summary>
        ///     Require the metadata address to use HTTPS. Default is true.
        /// </summary>
        public bool IdentityProviderMetadataRequireHttps { get; set; } = true;

        /// <summary>
        ///     The length of time a SAML response is trusted for
        /// </summary>
        public TimeSpan ResponseTrustLength { get; set; } = TimeSpan.FromMinutes(5);

        /// <summary>
        ///     An allowable margin of error when comparing timestamps on a SAML response
        /// </summary>
        public int TimeComparisonTolerance { get; set; }

        /// <summary>
        ///     Force authentication with identity provider
        /// </summary>
        public bool ForceAuthentication { get; set; }

        /// <summary>
        ///     The protocol binding to be used in the SAML authentication request
        /// </summary>   
        public string ProtocolBinding { get; set; } =
            "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";

        /// <summary>
        ///     The claim type to use for the name ID from the SAML response
        /// </summary>
        public string NameIdClaimType { get; set; } = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier";

        /// <summary>
        ///     Your licensee code
        /// </summary>
        public string Licensee { get; set; }

        /// <summary>
        ///     Your API key
        /// </summary>
        public string LicenseKey { get; set; }

        /// <summary>
        ///     The path where the IdP can redirect users after a sign out
        /// </summary>
        public PathString RemoteSignOutPath { get; set; }

        /// <summary>
        ///     The path where the IdP will call back signout acknowledgements to after it is called
        /// </summary>
        public PathString SignedOutCallbackPath { get; set; }
        
        /// <summary>
        /// Allow IdP-initiated SSO
        /// </summary>
        public bool AllowIdpInitiatedSso { get; set; }
        
        /// <summary>
        /// Redirect after a IdP-initiated SSO
        /// </summary>
        public PathString IdPInitiatedSsoCompletionPath { get; set; }

        /// <summary>
        /// Skip otherwise unrecognized requests made through the callback path
        /// </summary>
        public bool SkipUnrecognizedRequests { get; set; }
        
        /// <summary>
        /// Checks that the options are valid.
        /// </summary>
        public override void Validate()
        {
            // Base checks run first, so their errors surface before the SAML-specific ones.
            base.Validate();

            if (!CallbackPath.HasValue)
            {
                throw new ArgumentException(@"Options.CallbackPath must be provided.", nameof(CallbackPath));
            }

            if (ServiceProviderOptions == null)
            {
                throw new ArgumentException(@"Options.ServiceProviderOptions must be provided.", nameof(ServiceProviderOptions));
            }

            // Runs only after the null check above, which keeps this call from throwing a
            // NullReferenceException.
            ServiceProviderOptions.Validate();

            // Identity provider data comes from explicit options, from the metadata document, or
            // from both. Only when neither is set does this throw.
            if (IdentityProviderOptions == null && string.IsNullOrEmpty(IdentityProviderMetadataAddress))
            {
                throw new ArgumentException(@"Either Options.IdentityProviderOptions or Options.IdentityProviderMetadataAddress must be provided.", $"{nameof(IdentityProviderOptions)}/{nameof(IdentityProviderMetadataAddress)}");
            }

            // Null here means the identity provider data will be loaded from
            // IdentityProviderMetadataAddress.
            IdentityProviderOptions?.Validate();
        }

        /// <summary>
        /// Flattens these options into the SamlSpOptions handed to the factories. It assumes
        /// Validate has run, and a null ServiceProviderOptions throws here. CallbackPath becomes
        /// the assertion consumer path and RemoteSignOutPath the single logout path.
        /// </summary>
        internal SamlSpOptions GetSamlSpOptions() => new SamlSpOptions
        {
            EntityId = ServiceProviderOptions.EntityId,
            AcsPath = CallbackPath,
            SloPath = RemoteSignOutPath,
            AuthenticationRequestsSigned = ServiceProviderOptions.SignAuthenticationRequests,
            SigningCertificate = ServiceProviderOptions.SigningCertificate,
            EncryptionCertificate = ServiceProviderOptions.EncryptionCertificate,
            ResponseTrustLength = ResponseTrustLength,
            TimeComparisonTolerance = TimeComparisonTolerance,
            ForceAuthentication = ForceAuthentication,
            ProtocolBinding = ProtocolBinding,
            NameIdClaimType = NameIdClaimType
        };
    }
}

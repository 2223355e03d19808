/*
 * Service-provider settings that extend SamlOptions with entity ID, certificates, binding,
 * metadata defaults and the assertion consumer path, and build the absolute ACS URL. The ACS URL
 * is built the same way as the base SLO URL, with AcsPath as the final segment.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using System;
using System.Security.Cryptography.X509Certificates;

namespace IdentityServer4.Saml.Configuration
{
    public class SamlSpOptions : SamlOptions
    {
        public PathString AcsPath { get; set; }

        public bool AuthenticationRequestsSigned { get; set; } = true;

        public string EntityId { get; set; }

        public string NameIdClaimType { get; set; } = "sub";

        public X509Certificate2 SigningCertificate { get; set; }

        public X509Certificate2 EncryptionCertificate { get; set; }

        public string ProtocolBinding { get; set; } = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";

        /// <summary>
        /// Metadata defaults to no validity window and a cache duration of "PT1H", which is one
        /// hour in ISO 8601 duration form.
        /// </summary>
        public MetadataOptions Metadata { get; set; } = new MetadataOptions
        {
            ValidUntilInterval = null,
            CacheDuration = "PT1H"
        };

        public bool ForceAuthentication { get; set; }

        public string GetSamlSpAcsEndpoint(HttpContext context)
        {
            var authenticationFeature = context.Features.Get<IAuthenticationFeature>();
            var pathBase = authenticationFeature == null ? context.Request.PathBase : authenticationFeature.OriginalPathBase;

            return context.Request.Scheme + "://" + context.Request.Host + pathBase + AcsPath;
        }

        /// <summary>
        /// Calls base.GetSamlSloEndpoint non-virtually, so an override of GetSamlSloEndpoint in a
        /// derived class is bypassed here.
        /// </summary>
        [Obsolete("Use GetSamlSloEndpoint")]
        public string GetSamlSpSloEndpoint(HttpContext context)
            => base.GetSamlSloEndpoint(context);
    }
}

/*
 * Holds settings shared by SAML roles and builds the absolute single-logout URL from the current
 * request.
 */
using System;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

namespace IdentityServer4.Saml.Configuration
{
    public abstract class SamlOptions
    {
        public TimeSpan ResponseTrustLength { get; set; } = TimeSpan.FromMinutes(5);

        public PathString SloPath { get; set; }

        public bool RequireSignedSingleLogoutResponses { get; set; }

        /// <summary>
        /// Defaults to 0 when not set; its unit is defined by the code that reads it.
        /// </summary>
        public int TimeComparisonTolerance { get; set; }

        public virtual string GetSamlSloEndpoint(HttpContext context)
        {
            var authenticationFeature = context.Features.Get<IAuthenticationFeature>();
            var pathBase = authenticationFeature == null ? context.Request.PathBase : authenticationFeature.OriginalPathBase;

            return context.Request.Scheme + "://" + context.Request.Host + pathBase + SloPath;
        }
    }
}

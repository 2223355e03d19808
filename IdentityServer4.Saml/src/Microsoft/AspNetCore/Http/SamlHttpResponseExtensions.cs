/*
 * Builds the Content-Security-Policy for the single logout page and passes it to AddCspHeaders
 * with the given options.
 */
using IdentityServer4.Configuration;
using IdentityServer4.Extensions;
using Microsoft.AspNetCore.Http;
using System;

namespace Microsoft.AspNetCore.Http
{
    public static class SamlHttpResponseExtensions
    {
        public static void AddSloCspHeaders(this HttpResponse response, CspOptions options, string hash, string frameSources, string nonce)
        {
            // At CSP level One, styles also allow 'unsafe-inline', giving style-src
            // 'unsafe-inline' '{hash}'; at other levels only the hash is allowed.
            var additionalSources = options.Level == IdentityServer4.Models.CspLevel.One ? "'unsafe-inline' " : String.Empty;
            var value = $"default-src 'none'; style-src {additionalSources}'{hash}'; script-src 'nonce-{nonce}' https://code.jquery.com/jquery-3.4.1.slim.min.js";

            // frame-src is appended only when sources are given; otherwise default-src 'none' also
            // blocks frames.
            if (!string.IsNullOrEmpty(frameSources))
            {
                value += $"; frame-src {frameSources}";
            }

            response.Headers.AddCspHeaders(options, value);
        }
    }
}

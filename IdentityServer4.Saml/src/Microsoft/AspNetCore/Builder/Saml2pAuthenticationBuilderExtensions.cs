/*
 * Keeps the old UseSaml2pAuthentication entry point only as an obsolete stub: code that uses it
 * gets a compiler warning, and each call throws NotSupportedException.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Microsoft.AspNetCore.Builder
{
    public static class Saml2pAuthenticationBuilderExtensions
    {
        [Obsolete("UseSaml2pAuthenticationis obsolete. Configure SAML authentication with AddAuthentication().AddSaml2p in ConfigureServices")]
        public static IApplicationBuilder UseSaml2pAuthentication(this IApplicationBuilder app, Cydetra.AspNetCore.Authentication.Saml2p.Saml2pAuthenticationOptions options)
        {
            throw new NotSupportedException("This method is no longer supported");
        }
    }
}

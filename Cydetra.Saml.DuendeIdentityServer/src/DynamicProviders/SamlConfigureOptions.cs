/*
 * Fills the SAML 2.0 handler options for a dynamic identity provider from the settings stored on
 * that provider. Duende's base class calls Configure with a context that holds both the stored
 * provider and the handler's options. The stored settings are wrapped in a
 * Saml2pAuthenticationOptionsLite, and its ToOptions writes them onto the handler's options.
 */
using Duende.IdentityServer.Hosting.DynamicProviders;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers.Entities;

namespace Cydetra.Saml.DuendeIdentityServer.DynamicProviders;

public class SamlConfigureOptions(
    IHttpContextAccessor httpContextAccessor,
    ILogger<ConfigureAuthenticationOptions<Saml2pAuthenticationOptions, SamlDynamicIdentityProvider>> logger)
    : ConfigureAuthenticationOptions<Saml2pAuthenticationOptions, SamlDynamicIdentityProvider>(
        httpContextAccessor, logger)
{
    protected override void Configure(ConfigureAuthenticationContext<Saml2pAuthenticationOptions, SamlDynamicIdentityProvider> context)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(context.IdentityProvider);
        ArgumentNullException.ThrowIfNull(context.AuthenticationOptions);

        // A provider with no stored SAML options returns early and leaves the handler's options as
        // they are, without failing.
        if (context.IdentityProvider.SamlAuthenticationOptions is null)
        {
            return;
        }

        var serviceProviderOptions = new Saml2pAuthenticationOptionsLite(context.IdentityProvider.SamlAuthenticationOptions);

        serviceProviderOptions.ToOptions(context.AuthenticationOptions);
    }
}

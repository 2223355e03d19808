using Duende.IdentityServer.Configuration;
using Cydetra.Saml.Configuration;

namespace Cydetra.Saml.DuendeIdentityServer.Configuration;

/// <summary>
/// Configuration data structure for Duende IdentityServer-based SAML IdP.
/// </summary>
public class SamlHostOptions
{
    /// <summary>
    /// Constructor to validate and transform host options into protocol-agnostic options.
    /// </summary>
    public SamlHostOptions(IdentityServerOptions identityServerOptions)
    {
        // UserInteraction is checked separately because every copied URL and parameter is read
        // from it.
        ArgumentNullException.ThrowIfNull(identityServerOptions);
        ArgumentNullException.ThrowIfNull(identityServerOptions.UserInteraction);

        // These are copied at construction, so later changes to the IdentityServer options are not
        // reflected here.
        UserInteraction = new SamlHostUserInteractionOptions
        {
            LoginUrl = identityServerOptions.UserInteraction?.LoginUrl,
            LoginReturnUrlParameter = identityServerOptions.UserInteraction?.LoginReturnUrlParameter,
            LogoutUrl = identityServerOptions.UserInteraction?.LogoutUrl,
            LogoutIdParameter = identityServerOptions.UserInteraction?.LogoutIdParameter,
            ErrorUrl = identityServerOptions.UserInteraction?.ErrorUrl,
            ErrorIdParameter = identityServerOptions.UserInteraction?.ErrorIdParameter
        };
    }

    /// <summary>
    /// Gets the user interaction configuration.
    /// </summary>
    public SamlHostUserInteractionOptions UserInteraction { get; }
}

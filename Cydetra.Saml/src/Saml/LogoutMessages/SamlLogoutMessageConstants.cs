namespace Cydetra.Saml.LogoutMessages;

/// <summary>
/// How the host's logout reaches the SAML single logout endpoint: the front-channel callback path
/// under the SLO endpoint, and the parameter that names the stored logout message.
/// </summary>
public static class SamlLogoutMessageConstants
{
    public const string CallbackPath = "slo/callback";

    public const string LogoutIdParameter = "logoutId";
}

namespace Cydetra.Saml.Configuration;

/// <summary>
/// The hosting identity server's login, logout and error pages, as the SAML endpoints send the user to them.
/// </summary>
public class SamlHostUserInteractionOptions
{
    public string LoginUrl { get; set; }

    public string LoginReturnUrlParameter { get; set; }

    public string LogoutUrl { get; set; }

    public string LogoutIdParameter { get; set; }

    public string ErrorUrl { get; set; }

    public string ErrorIdParameter { get; set; }
}

namespace Cydetra.Saml.Models;

/// <summary>
/// An error that the host's error page shows.
/// </summary>
public class SamlErrorMessage
{
    public string RequestId { get; set; }

    public string Error { get; set; }

    public string ErrorDescription { get; set; }
}

using Cydetra.Saml.Models;

namespace Cydetra.Saml.Generators;

/// <summary>
/// A SAML message built for one binding, or the error that stopped it.
/// </summary>
public abstract class GeneratedMessage
{
    public SamlMessage Message { get; set; }

    public string RelayState { get; set; }

    public string Error { get; set; }

    public string ErrorDescription { get; set; }

    /// <summary>
    /// An Error that is empty or whitespace counts as no error.
    /// </summary>
    public bool IsError => !string.IsNullOrWhiteSpace(Error);
}

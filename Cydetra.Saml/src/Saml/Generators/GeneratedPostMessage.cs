using Cydetra.Saml.Configuration;

namespace Cydetra.Saml.Generators;

/// <summary>
/// An HTML page whose form posts the message.
/// </summary>
public class GeneratedPostMessage : GeneratedMessage
{
    public string FormPostHtml { get; set; }

    public SamlCspOptions CspOptions { get; set; }
}

namespace Cydetra.Saml.Generators;

/// <summary>
/// The query string that carries the message on a redirect.
/// </summary>
public class GeneratedRedirectMessage : GeneratedMessage
{
    public string QueryString { get; set; }
}

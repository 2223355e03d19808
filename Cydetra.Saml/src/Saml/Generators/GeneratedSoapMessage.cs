namespace Cydetra.Saml.Generators;

/// <summary>
/// The SOAP envelope that carries the message over the back channel.
/// </summary>
public class GeneratedSoapMessage : GeneratedMessage
{
    public string SoapMessage { get; set; }
}

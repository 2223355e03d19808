namespace Cydetra.Saml.Configuration;

/// <summary>
/// Algorithms used to sign outgoing SAML messages.
/// </summary>
public class SigningOptions
{
    public string SignatureAlgorithm { get; set; } = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";

    public string DigestAlgorithm { get; set; } = "http://www.w3.org/2001/04/xmlenc#sha256";

    public string CanonicalizationMethod { get; set; } = "http://www.w3.org/2001/10/xml-exc-c14n#";
}

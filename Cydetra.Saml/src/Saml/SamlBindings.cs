namespace Cydetra.Saml;

/// <summary>
/// The SAML 2.0 binding URNs.
/// </summary>
public static class SamlBindings
{
    /// <summary>
    /// Full URNs, the form metadata Binding attributes carry.
    /// </summary>
    public const string HttpPost = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";
    public const string HttpRedirect = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect";
    public const string HttpArtifact = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact";
    public const string Soap = "urn:oasis:names:tc:SAML:2.0:bindings:SOAP";
}

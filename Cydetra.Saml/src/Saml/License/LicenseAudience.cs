namespace Cydetra.Saml.License;

/// <summary>
/// The product a licence is checked for.
/// </summary>
public enum LicenseAudience
{
    SAML2P
}

namespace Cydetra.Saml.Configuration;

/// <summary>
/// Content security policy settings for the HTML form pages that post SAML messages.
/// </summary>
public class SamlCspOptions
{
}

namespace Cydetra.Saml.Models;

/// <summary>
/// The Comparison attribute of a RequestedAuthnContext.
/// </summary>
public enum Comparison
{
    Exact,
    Minimum,
    Maximum,
    Better
}

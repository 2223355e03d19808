namespace Cydetra.Saml.Generators;

/// <summary>
/// Adds no members; it only gives the logout generator its own type.
/// </summary>
public interface ISamlSingleLogoutRequestGenerator : ISamlRequestGenerator
{
}

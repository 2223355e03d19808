namespace Cydetra.Saml.Generators;

/// <summary>
/// Adds no members; it only gives the sign-on generator its own type.
/// </summary>
public interface ISamlSingleSignOnRequestGenerator : ISamlRequestGenerator
{
}

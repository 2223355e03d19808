using Cydetra.Saml.Models;

namespace Cydetra.Saml;

/// <summary>
/// Turns an entity descriptor into its metadata XML text.
/// </summary>
public interface ISamlMetadataSerializer
{
    Task<string> Serialize(SamlEntityDescriptor entityDescriptor);
}

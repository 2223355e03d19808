using Cydetra.Saml.Models;

namespace Cydetra.Saml.Parsers;

public interface ISamlMetadataSerializer
{
    Task<string> Serialize(SamlEntityDescriptor entityDescriptor);
}

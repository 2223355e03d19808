using Cydetra.Saml.Models;

namespace Cydetra.Saml.Generators;

public interface IServiceProviderMetadataGenerator
{
    /// <summary>
    /// Takes no arguments, so everything comes from the implementation's own configuration.
    /// </summary>
    Task<SamlEntityDescriptor> GenerateMetadata();
}

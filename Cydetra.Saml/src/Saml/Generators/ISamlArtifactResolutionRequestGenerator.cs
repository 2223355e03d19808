using Cydetra.IdentityModel.Metadata;

namespace Cydetra.Saml.Generators;

public interface ISamlArtifactResolutionRequestGenerator
{
    /// <summary>
    /// Expects a non-null issuer and destination and a non-blank artifact.
    /// </summary>
    Task<GeneratedSoapMessage> CreateArtifactResolveRequest(EntityId issuer, string artifact, Uri destination);
}

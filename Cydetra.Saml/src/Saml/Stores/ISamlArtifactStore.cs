using Cydetra.Saml.Models;

namespace Cydetra.Saml.Stores;

/// <summary>
/// Holds artifact data under its artifact string for a later Get or Remove.
/// </summary>
public interface ISamlArtifactStore
{
    Task<SamlArtifactData> Get(string artifact);

    Task Store(string artifact, SamlArtifactData artifactData);

    Task Remove(string artifact);
}

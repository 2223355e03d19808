namespace Cydetra.Saml.Services;

public interface ISamlArtifactService
{
    /// <summary>
    /// The endpoint index tells the receiver which artifact resolution endpoint to call.
    /// </summary>
    string CreateArtifact(string entityId, int endpointIndex);

    ISamlArtifact ParseArtifact(string artifact);
}

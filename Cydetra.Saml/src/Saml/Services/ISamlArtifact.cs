namespace Cydetra.Saml.Services;

/// <summary>
/// The parts of a SAML artifact.
/// </summary>
public interface ISamlArtifact
{
    int TypeCode { get; }

    int EndpointIndex { get; }

    byte[] SourceId { get; }

    byte[] MessageHandle { get; }
}

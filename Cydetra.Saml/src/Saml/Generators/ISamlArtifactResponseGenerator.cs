using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Generators;

public interface ISamlArtifactResponseGenerator
{
    /// <summary>
    /// Answers a validated ArtifactResolve request with a SOAP response from issuer.
    /// </summary>
    Task<GeneratedSoapMessage> CreateSoapBindingResponse(ValidatedSamlMessage artifactResolveRequest, string issuer);
}

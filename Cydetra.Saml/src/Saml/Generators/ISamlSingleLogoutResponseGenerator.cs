using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Generators;

/// <summary>
/// Builds the logout response to a validated logout request.
/// </summary>
public interface ISamlSingleLogoutResponseGenerator
{
    Task<GeneratedPostMessage> CreatePostBindingResponse(ValidatedSamlMessage request, string issuer);

    Task<GeneratedRedirectMessage> CreateRedirectBindingResponse(ValidatedSamlMessage request, string issuer);

    Task<GeneratedMessage> CreateArtifactBindingResponse(ValidatedSamlMessage request, string issuer);
}

using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation;

/// <summary>
/// Validates an artifact resolve request that an identity provider sends to this service
/// provider.
/// </summary>
public interface ISamlArtifactResolveSpRequestValidator
{
    Task<SamlValidationResult> Validate(string soapRequest, IdentityProvider identityProvider);
}

using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation;

/// <summary>
/// Validates the SOAP artifact response that answers an artifact resolve request.
/// </summary>
public interface ISamlArtifactResolveValidator
{
    Task<SamlValidationResult> Validate(string soapResponse, IdentityProvider identityProvider, Saml2Id artifactResolveRequestId);
}

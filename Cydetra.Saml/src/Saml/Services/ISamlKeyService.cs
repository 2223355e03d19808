using Microsoft.IdentityModel.Tokens;

namespace Cydetra.Saml.Services;

/// <summary>
/// Resolves the keys that sign outgoing messages and validate incoming ones.
/// </summary>
public interface ISamlKeyService
{
    Task<SigningCredentials> GetSigningCredentials();

    Task<IEnumerable<SamlSecurityKey>> GetValidationKeys();
}

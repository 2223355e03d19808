using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Tokens;

namespace Cydetra.Saml.Services;

/// <summary>
/// Base of the key services: signing credentials come from a key store that the subclass names;
/// only RSA and X509 keys can serve SAML.
/// </summary>
public abstract class SamlBaseKeyService : ISamlKeyService
{
    protected abstract Task<SigningCredentials> GetSigningCredentialsFromKeyStore();

    public virtual Task<SigningCredentials> GetSigningCredentials() => GetSigningCredentialsFromKeyStore();

    public abstract Task<IEnumerable<SamlSecurityKey>> GetValidationKeys();

    /// <summary>
    /// A SAML key for an X509 or RSA key; null for any other kind, or when the key or algorithm is
    /// missing.
    /// </summary>
    protected virtual SamlSecurityKey CreateSamlSecurityKey(SecurityKey key, string signingAlgorithm)
    {
        if (key is not (X509SecurityKey or RsaSecurityKey) || string.IsNullOrWhiteSpace(signingAlgorithm))
        {
            return null;
        }

        return new SamlSecurityKey(key, signingAlgorithm);
    }

    protected static SecurityKey CreateKey(X509Certificate2 certificate) => new X509SecurityKey(certificate);
}

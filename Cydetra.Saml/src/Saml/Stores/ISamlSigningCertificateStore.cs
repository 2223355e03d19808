using System.Security.Cryptography.X509Certificates;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.Stores;

/// <summary>
/// Gives the certificate to sign with and, separately, the keys that signatures are validated
/// against.
/// </summary>
public interface ISamlSigningCertificateStore
{
    Task<X509Certificate2> GetSigningCertificate();

    Task<IEnumerable<SamlSecurityKey>> GetValidationKeys();
}

using Microsoft.IdentityModel.Tokens;
using Cydetra.Saml.Configuration;

namespace Cydetra.Saml.Services;

/// <summary>
/// Keys from a service provider's options: its signing certificate signs, and it validates
/// together with the extra validation certificates.
/// </summary>
public class SamlOptionsKeyService : SamlBaseKeyService
{
    private readonly SamlSpOptions options;

    public SamlOptionsKeyService(SamlSpOptions options)
    {
        this.options = options ?? throw new ArgumentNullException(nameof(options));
    }

    /// <summary>
    /// No signing certificate means null credentials, not an exception; signing always uses
    /// RSA-SHA256.
    /// </summary>
    protected override Task<SigningCredentials> GetSigningCredentialsFromKeyStore() =>
        Task.FromResult(options.SigningCertificate == null
            ? null
            : new SigningCredentials(CreateKey(options.SigningCertificate), SecurityAlgorithms.RsaSha256));

    public override Task<IEnumerable<SamlSecurityKey>> GetValidationKeys()
    {
        // The signing certificate comes first so it validates too; nulls from either source are
        // skipped below.
        var certificates = new[] { options.SigningCertificate }.Concat(options.ValidationCertificates ?? Enumerable.Empty<System.Security.Cryptography.X509Certificates.X509Certificate2>());
        return Task.FromResult<IEnumerable<SamlSecurityKey>>(certificates
            .Where(x => x != null)
            .Select(x => CreateSamlSecurityKey(CreateKey(x), SecurityAlgorithms.RsaSha256))
            .ToList());
    }
}

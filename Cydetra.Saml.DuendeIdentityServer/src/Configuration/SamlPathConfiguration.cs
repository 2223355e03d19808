/*
 * Exposes the server's base path, base URL and issuer name to SAML code. Path and URL are read
 * from IServerUrls on every access, while the issuer comes from IIssuerNameService once and is
 * then reused.
 */
using Duende.IdentityServer.Services;
using Cydetra.Saml.Configuration;

namespace Cydetra.Saml.DuendeIdentityServer.Configuration;

/// <summary>
/// Strategy to configure paths.
/// </summary>
public class SamlPathConfiguration : ISamlPathConfiguration
{
    private readonly IServerUrls serverUrls;

    private readonly Lazy<string> cachedIssuerUri;

    /// <inheritdoc />
    public string? RootPath => serverUrls.BasePath;

    /// <inheritdoc />
    public string RootUrl => serverUrls.BaseUrl;

    /// <inheritdoc />
    public string IssuerUri => cachedIssuerUri.Value;

    /// <summary>
    /// Constructer for SAML path configuration.
    /// </summary>
    public SamlPathConfiguration(IIssuerNameService issuerNameService, IServerUrls serverUrls)
    {
        ArgumentNullException.ThrowIfNull(issuerNameService);
        ArgumentNullException.ThrowIfNull(serverUrls);
        this.serverUrls = serverUrls;

        // Lazy defers the issuer lookup until IssuerUri is first read, and later reads of this
        // instance return that same value.
        cachedIssuerUri = new Lazy<string>(() =>
        {
            return issuerNameService.GetCurrentAsync().Result;
        });
    }
}

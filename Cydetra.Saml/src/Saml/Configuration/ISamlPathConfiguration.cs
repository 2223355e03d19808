namespace Cydetra.Saml.Configuration;

/// <summary>
/// Where the hosting identity server is reachable; the SAML endpoints are built from it.
/// </summary>
public interface ISamlPathConfiguration
{
    /// <summary>Path base of the host, if any.</summary>
    string? RootPath { get; }

    /// <summary>Absolute base URL of the host.</summary>
    string RootUrl { get; }

    /// <summary>Issuer (entity id) of the identity provider.</summary>
    string IssuerUri { get; }
}

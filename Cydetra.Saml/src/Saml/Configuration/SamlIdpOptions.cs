namespace Cydetra.Saml.Configuration;

/// <summary>
/// Options of the SAML identity provider, whatever identity server hosts it.
/// </summary>
public class SamlIdpOptions : SamlOptions
{
    /// <summary>Name the licence was issued to.</summary>
    public string Licensee { get; set; }

    /// <summary>The licence key; checked by the middleware before an endpoint runs.</summary>
    public string LicenseKey { get; set; }

    /// <summary>Path, under the issuer, where the SAML endpoints (sso, slo, metadata) are served.</summary>
    public string SamlEndpoint { get; set; } = "saml";

    /// <summary>When set, identity server front-channel logout also calls the SAML SLO callback in an iframe.</summary>
    public bool UseIFramesForSlo { get; set; }

    /// <summary>Name of the return URL parameter that carries the stored SAML request's id.</summary>
    public string RequestIdParameter { get; set; } = "requestId";

    /// <summary>How long a stored SAML request waits for the user to sign in.</summary>
    public TimeSpan RequestLifetime { get; set; } = TimeSpan.FromMinutes(30);

    /// <summary>Whether LogoutRequests from service providers must be signed.</summary>
    public bool RequireSignedLogoutRequests { get; set; }

    /// <summary>Whether LogoutResponses from service providers must be signed.</summary>
    public bool RequireSignedLogoutResponses { get; set; }
}

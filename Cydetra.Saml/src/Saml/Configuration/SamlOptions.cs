using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

namespace Cydetra.Saml.Configuration;

/// <summary>
/// Settings shared by the SAML roles: message logging, time checks and artifact delivery.
/// </summary>
public class SamlOptions
{
    public bool LogSamlMessages { get; set; }

    public int TimeComparisonTolerance { get; set; }

    public TimeSpan MessageTrustLength { get; set; } = TimeSpan.FromMinutes(5);

    public TimeSpan ArtifactLifeTime { get; set; } = TimeSpan.FromMinutes(5);

    public string ArtifactDeliveryBindingType { get; set; } = SamlConstants.Bindings.HttpRedirect;

    public SigningOptions SigningOptions { get; set; } = new SigningOptions();

    public SamlCspOptions CspOptions { get; set; } = new SamlCspOptions();

    public PathString SloPath { get; set; }

    public virtual string GetSamlSloEndpoint(HttpContext context) => GetEndpoint(context, SloPath);

    /// <summary>
    /// The original path base from the authentication feature wins, so a path base changed later
    /// in the pipeline does not alter the endpoint.
    /// </summary>
    protected static string GetEndpoint(HttpContext context, PathString path)
    {
        var authenticationFeature = context.Features.Get<IAuthenticationFeature>();
        var pathBase = authenticationFeature == null ? context.Request.PathBase : authenticationFeature.OriginalPathBase;

        return context.Request.Scheme + "://" + context.Request.Host + pathBase + path;
    }
}

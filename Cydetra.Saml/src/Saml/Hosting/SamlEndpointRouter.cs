using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Endpoints;
using Cydetra.Saml.Extensions;

namespace Cydetra.Saml.Hosting;

/// <summary>
/// The SAML endpoints that a request path can be routed to.
/// </summary>
public enum SamlEndpointName
{
    IdpLogin,
    IdpLogout,
    IdpError,
    /// <summary>The identity provider's single logout endpoint ("{SamlEndpoint}/slo", with its front-channel "slo/callback").</summary>
    SingleLogout
}

/// <summary>
/// Which handler type serves an endpoint.
/// </summary>
public class SamlEndpointMapping
{
    public SamlEndpointName Endpoint { get; set; }

    public Type Handler { get; set; }
}

/// <summary>
/// Finds the SAML endpoint handler for a request, if any.
/// </summary>
public interface ISamlEndpointRouter
{
    ISamlEndpointHandler Find(HttpContext context);
}

/// <summary>
/// Routes by path: each path maps to an endpoint name, each name to the handler type last registered for it.
/// </summary>
public class SamlEndpointRouter : ISamlEndpointRouter
{
    private readonly Dictionary<string, SamlEndpointName> pathToNameMap;
    private readonly IEnumerable<SamlEndpointMapping> mappings;
    private readonly ILogger<SamlEndpointRouter> logger;

    public SamlEndpointRouter(Dictionary<string, SamlEndpointName> pathToNameMap, IEnumerable<SamlEndpointMapping> mappings, ILogger<SamlEndpointRouter> logger)
    {
        this.pathToNameMap = pathToNameMap ?? throw new ArgumentNullException(nameof(pathToNameMap));
        this.mappings = mappings ?? throw new ArgumentNullException(nameof(mappings));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public ISamlEndpointHandler Find(HttpContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // Matching is by segment, so "/saml" matches "/saml/sso" but not "/samlx"; dictionary
        // order decides between overlapping paths.
        foreach (var (path, name) in pathToNameMap)
        {
            if (context.Request.Path.StartsWithSegments(path.EnsureLeadingSlash()))
            {
                logger.LogDebug("Request path {path} matched to endpoint type {endpoint}", context.Request.Path, name);
                return GetEndpoint(name, context);
            }
        }

        logger.LogTrace("No endpoint entry found for request path: {path}", context.Request.Path);
        return null;
    }

    private ISamlEndpointHandler GetEndpoint(SamlEndpointName endpointName, HttpContext context)
    {
        // The last mapping wins, so a later registration overrides an earlier one.
        var mapping = mappings.LastOrDefault(x => x.Endpoint == endpointName);
        if (mapping == null)
        {
            logger.LogError("No mapping found for endpoint: {endpoint}", endpointName);
            return null;
        }

        logger.LogDebug("Mapping found for endpoint: {endpoint}, creating handler: {endpointHandler}", endpointName, mapping.Handler.FullName);
        return context.RequestServices.GetService(mapping.Handler) as ISamlEndpointHandler;
    }
}

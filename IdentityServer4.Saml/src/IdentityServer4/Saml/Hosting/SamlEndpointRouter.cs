/*
 * Maps request paths to endpoint handlers. Find tries each configured path prefix and takes the
 * first one that matches the request path on whole segments. GetEndpoint then picks the most
 * recently added mapping for that endpoint name and resolves its handler type from the request's
 * service provider. Null is returned when no path matches, or when no mapping or service exists,
 * and the middleware then passes the request on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using IdentityServer4.Hosting;
using IdentityServer4.Saml.Extensions;
using Microsoft.Extensions.Logging;

namespace IdentityServer4.Saml.Hosting
{
    internal class SamlEndpointRouter : ISamlEndpointRouter
    {
        private readonly Dictionary<string, SamlEndpointName> pathToNameMap;
        private readonly IEnumerable<SamlEndpointMapping> mappings;
        private readonly ILogger<SamlEndpointRouter> logger;

        public SamlEndpointRouter(Dictionary<string, SamlEndpointName> pathToNameMap, IEnumerable<SamlEndpointMapping> mappings, ILogger<SamlEndpointRouter> logger)
        {
            this.pathToNameMap = pathToNameMap;
            this.mappings = mappings;
            this.logger = logger;
        }

        public IEndpointHandler Find(HttpContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // The first match wins. If prefixes overlap, which one matches depends on the
            // dictionary's enumeration order.
            foreach (var path in pathToNameMap.Keys)
            {
                // PathString requires a leading slash, so configured paths are normalized before
                // comparison.
                var localPath = path.EnsureLeadingSlash();

                // Matching is by whole segments and ignores case by default. For example,
                // "/saml/sso" matches "/saml/sso/x" but not "/saml/ssox".
                if (context.Request.Path.StartsWithSegments(localPath))
                {
                    var name = pathToNameMap[path];
                    logger.LogDebug("Request path {path} matched to endpoint type {endpoint}", context.Request.Path, name);

                    return GetEndpoint(name, context);
                }
            }

            logger.LogTrace("No endpoint entry found for request path: {path}", context.Request.Path);
            return null;
        }

        private IEndpointHandler GetEndpoint(SamlEndpointName endpointName, HttpContext context)
        {
            // LastOrDefault lets a later mapping for the same endpoint override an earlier one.
            var mapping = mappings.LastOrDefault(x => x.Endpoint == endpointName);
            if (mapping != null)
            {
                logger.LogDebug("Mapping found for endpoint: {endpoint}, creating handler: {endpointHandler}", endpointName, mapping.Handler.FullName);
                // Null is returned if the handler type is not registered or does not implement
                // IEndpointHandler.
                return context.RequestServices.GetService(mapping.Handler) as IEndpointHandler;
            }

            logger.LogError("No mapping found for endpoint: {endpoint}", endpointName);
            return null;
        }
    }
}

/*
 * Request helpers for choosing the authentication scheme, detecting MCP endpoint calls and listing
 * the caller's scopes. Two of them read the admin UI configuration from request services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Net.Http.Headers;

namespace GalviZa.Manager.UI.Extensions;

public static class HttpContextExtensions
{
    public static string GetSchemeFromAuthHeader(this HttpContext context, string defaultScheme)
    {
        // GetRequiredService throws if the configuration is not registered.
        var configuration = context.RequestServices.GetRequiredService<IAdminUIConfiguration>();
        // An MCP path wins over any Authorization header. This test is a case-sensitive suffix
        // match, while CallingMcpEndpoint matches a prefix ignoring case.
        if (configuration.McpOptions.RoutePath != null &&
            ((string)context.Request.Path).EndsWith(configuration.McpOptions.RoutePath))
        {
            return "McpAuth";
        }
        
        var bearer = (string)context.Request.Headers[HeaderNames.Authorization];
        if (!string.IsNullOrEmpty(bearer) && bearer.StartsWith("DPoP "))
        {
            return "DPoP";
        }

        if (!string.IsNullOrEmpty(bearer) && bearer.StartsWith("Bearer "))
        {
            return "Bearer";
        }
        
        return defaultScheme;
    }

    public static bool CallingMcpEndpoint(this HttpContext context)
    {
        var path = context.Request.Path.Value;

        if (string.IsNullOrEmpty(path) || context.Request.Method != HttpMethods.Post)
        {
            return false;
        }

        // GetService yields null when unregistered, so this method returns false instead of
        // throwing.
        var configuration =
            context.RequestServices.GetService(typeof(IAdminUIConfiguration)) as IAdminUIConfiguration;

        if (configuration == null || configuration.McpOptions.RoutePath == null)
        {
            return false;
        }

        return path.StartsWith(configuration.McpOptions.RoutePath,
            StringComparison.OrdinalIgnoreCase);
    }

    public static List<string> GetUserScopes(this HttpContext context)
    {
        var scopeClaims = context.User.Claims
            .Where(x => string.Equals(x.Type, "scope", StringComparison.OrdinalIgnoreCase))
            .Select(x => x.Value)
            .ToList();
        // A single claim is treated as a space-separated list, so "api1 api2" gives "api1" and
        // "api2". Several claims are returned unchanged, and none gives an empty list. Double
        // spaces produce empty entries.
        if (scopeClaims.Count == 1)
        {
            scopeClaims = scopeClaims.First().Split(' ').ToList();
        }

        return scopeClaims;
    }
}

/*
 * Chooses an authentication scheme from the Authorization header prefix: "DPoP " maps to DPoP and
 * "Bearer " to the JWT bearer scheme. Anything else, or no header, gets the caller's default.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;

namespace GalviZa.Manager.UI.Extensions;

public static class HttpContextExtensions
{
    public static string GetSchemeFromAuthHeader(this HttpContext context, string defaultScheme)
    {
        string authHeader = context.Request.Headers[HeaderNames.Authorization];
        
        // Prefix checks are case-sensitive, so "bearer x" falls through to the default.
        if (!string.IsNullOrEmpty(authHeader) && authHeader.StartsWith("DPoP "))
        {
            return "DPoP";
        }
        
        if (!string.IsNullOrEmpty(authHeader) && authHeader.StartsWith("Bearer "))
        {
            return JwtBearerDefaults.AuthenticationScheme;
        }
        return defaultScheme;
    }
}

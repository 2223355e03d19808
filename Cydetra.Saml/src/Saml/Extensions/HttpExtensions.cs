using System.Security.Claims;
using Microsoft.AspNetCore.Http;

namespace Cydetra.Saml.Extensions;

public static class HttpExtensions
{
    public static void AddNoCacheHeaders(this HttpResponse response)
    {
        response.Headers.CacheControl = "no-store, no-cache, max-age=0";
        response.Headers.Pragma = "no-cache";
    }

    public static bool IsAuthenticated(this ClaimsPrincipal principal) => principal?.Identity?.IsAuthenticated == true;

    /// <summary>
    /// Only one slash is removed: "a//" becomes "a/". Null passes through.
    /// </summary>
    public static string RemoveTrailingSlash(this string url) => url != null && url.EndsWith('/') ? url[..^1] : url;
}

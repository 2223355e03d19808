using Microsoft.AspNetCore.WebUtilities;

namespace Cydetra.Saml.Extensions;

public static class UrlExtensions
{
    /// <summary>
    /// Null stays null, and a URL already ending in a slash is returned unchanged.
    /// </summary>
    public static string EnsureTrailingSlash(this string url) => url == null || url.EndsWith('/') ? url : url + "/";

    public static string EnsureLeadingSlash(this string url) => url == null || url.StartsWith('/') ? url : "/" + url;

    /// <summary>Appends name=value (encoded) to the URL's query.</summary>
    public static string AddQueryString(this string url, string name, string value) => QueryHelpers.AddQueryString(url, name, value);
}

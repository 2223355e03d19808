// Stand-in for IdentityServer4 4.x's string, response and collection helpers that the SAML plug-in (IdentityServer4.Saml) calls.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

namespace IdentityServer4.Extensions
{
    public static class StringExtensions
    {
        /// <summary>A path on this host: "/x" or "~/x", not "//host" or "/\host".</summary>
        public static bool IsLocalUrl(this string url) =>
            !string.IsNullOrEmpty(url)
            && ((url[0] == '/' && (url.Length == 1 || (url[1] != '/' && url[1] != '\\')))
                || (url.Length > 1 && url[0] == '~' && url[1] == '/'));

        public static string AddQueryString(this string url, string name, string value) => QueryHelpers.AddQueryString(url, name, value);

        /// <summary>Scheme, host and port of an absolute URL; null for anything else.</summary>
        public static string GetOrigin(this string url) =>
            Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.GetLeftPart(UriPartial.Authority) : null;
    }

    public static class HttpResponseExtensions
    {
        public static void SetNoCache(this HttpResponse response)
        {
            response.Headers["Cache-Control"] = "no-store, no-cache, max-age=0";
            response.Headers["Pragma"] = "no-cache";
        }

        public static async Task WriteHtmlAsync(this HttpResponse response, string html)
        {
            response.ContentType = "text/html; charset=UTF-8";
            await response.WriteAsync(html, System.Text.Encoding.UTF8);
        }
    }

    public static class NameValueCollectionExtensions
    {
        /// <summary>Every value of a query, form or parsed query string; a key with several values keeps all.</summary>
        public static NameValueCollection AsNameValueCollection(this IEnumerable<KeyValuePair<string, StringValues>> collection)
        {
            var values = new NameValueCollection();
            foreach (var field in collection)
            {
                foreach (var value in field.Value)
                {
                    values.Add(field.Key, value);
                }
            }

            return values;
        }
    }
}

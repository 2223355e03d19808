namespace IdentityServer4.Saml.Extensions
{
    public static class StringExtensions
    {
        public static string EnsureTrailingSlash(this string url) => url == null || url.EndsWith("/") ? url : url + "/";

        public static string EnsureLeadingSlash(this string url) => url == null || url.StartsWith("/") ? url : "/" + url;

        /// <summary>
        /// Only one slash is removed: "a//" becomes "a/". All three methods return null for null.
        /// </summary>
        public static string RemoveTrailingSlash(this string url) => url != null && url.EndsWith("/") ? url[..^1] : url;
    }
}

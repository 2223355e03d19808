namespace Cydetra.Enforcer.AspNetCore.PIP
{
    /// <summary>
    /// Constants for standard HTTP request names made available by <see cref="HttpRequestAttributeValueProvider"/>
    /// </summary>
    internal static class HttpRequestStandardAttributes
    {
        /// <summary>
        /// These names are the keys of standardValueExtractorMap; a policy must use them exactly,
        /// since the lookup is by exact string.
        /// </summary>
        public const string Verb = "verb";
        public const string Url = "url";
        public const string Scheme = "scheme";
        public const string Host = "host";
        public const string Path = "path";
        public const string Query = "query";
        public const string Port = "port";
    }
}

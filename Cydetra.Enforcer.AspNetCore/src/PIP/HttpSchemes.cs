namespace Cydetra.Enforcer.AspNetCore.PIP
{
    /// <summary>
    /// The URL Scheme names we support
    /// </summary>
    internal static class HttpSchemes
    {
        /// <summary>
        /// Compared ignoring case in GetPort.
        /// </summary>
        public const string HTTP = "http";
        public const string HTTPS = "https";
    }
}

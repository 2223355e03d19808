namespace Cydetra.Enforcer.AspNetCore.PIP
{
    /// <summary>
    /// The default ports for HTTP and HTTPS
    /// </summary>
    internal static class StandardPorts
    {
        /// <summary>
        /// Used as the port only when the request names none.
        /// </summary>
        public const long HTTP = 80;
        public const long HTTPS = 443;
    }
}

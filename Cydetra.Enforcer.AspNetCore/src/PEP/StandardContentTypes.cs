namespace Cydetra.Enforcer.AspNetCore.PEP
{
    /// <summary>
    /// Standard content type values
    /// </summary>
    internal static class StandardContentTypes
    {
        /// <summary>
        /// Default for API deny handlers.
        /// </summary>
        public const string PlainText = "text/plain";
        /// <summary>
        /// Default for JSON deny handlers when no content type is configured.
        /// </summary>
        public const string Json = "application/json";
    }
}

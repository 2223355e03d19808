namespace Cydetra.Enforcer.AspNetCore
{
    /// <summary>
    /// The categories of log messages emitted by this library
    /// </summary>
    internal static class AspNetEnforcerLoggerSources
    {
        /// <summary>
        /// An IEndpointFilter that performs authorization with Enforcer
        /// </summary>
        public const string EnforcerAuthorizationAttribute = nameof(EnforcerAuthorizationAttribute);
    }
}

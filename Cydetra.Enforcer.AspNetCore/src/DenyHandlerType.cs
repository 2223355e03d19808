namespace Cydetra.Enforcer.AspNetCore
{
    /// <summary>
    /// The types of deny handler
    /// </summary>
    public enum DenyHandlerType
    {
        /// <summary>
        /// Use server default handler - must match IEnforcerUnresolvedAdviceHandler interface
        /// </summary>
        Default,

        /// <summary>
        /// Render a View - must match ITypedEnforcerDenyHandler and provide a View model to the view to render
        /// </summary>
        View,

        /// <summary>
        /// Create an API response result
        /// </summary>
        API
    }
}

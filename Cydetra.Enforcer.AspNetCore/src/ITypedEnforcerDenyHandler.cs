namespace Cydetra.Enforcer.AspNetCore
{
    /// <summary>
    /// Indicates that the interface is capable of identifying which <see cref="DenyHandlerType"/> it produces
    /// </summary>
    internal interface ITypedEnforcerDenyHandler : IEnforcerDenyHandler
    {
        /// <summary>
        /// Get the type of <see cref="DenyHandlerType"/> this instance has
        /// </summary>
        DenyHandlerType HandlerType { get; }
    }
}

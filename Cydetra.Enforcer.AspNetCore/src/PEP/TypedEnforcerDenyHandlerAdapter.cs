using Microsoft.AspNetCore.Http;
using Cydetra.Enforcer.PEP;
using Cydetra.Enforcer.PolicyModels;
using System;
using System.Threading.Tasks;

namespace Cydetra.Enforcer.AspNetCore.PEP
{
    /// <summary>
    /// Adapts an existing <see cref="IEnforcerDenyHandler"/> to act as a <see cref="ITypedEnforcerDenyHandler"/>.
    /// </summary>
    internal class TypedEnforcerDenyHandlerAdapter : ITypedEnforcerDenyHandler
    {
        private readonly IEnforcerDenyHandler denyHandler;

        /// <summary>
        /// The handler type is taken on trust; it is not checked against the concrete type of the
        /// wrapped handler.
        /// </summary>
        public TypedEnforcerDenyHandlerAdapter(IEnforcerDenyHandler denyHandler, DenyHandlerType handlerType)
        {
            this.denyHandler = denyHandler ?? throw new ArgumentNullException(nameof(denyHandler));
            this.HandlerType = handlerType;
        }

        /// <summary>
        /// Internal access to the adapted object
        /// </summary>
        internal IEnforcerDenyHandler Adapted => this.denyHandler;

        /// <summary>
        /// Implement <see cref="ITypedEnforcerDenyHandler.HandlerType"/> provided at construction
        /// </summary>
        public DenyHandlerType HandlerType { get; }

        /// <summary>
        /// Implement <see cref="IEnforcerDenyHandler.SetDenyResult(HttpContext, PolicyEvaluationOutcome)"/> by simply
        /// passing to the adapted object.
        /// </summary>
        public Task SetDenyResult(HttpContext context, PolicyEvaluationOutcome outcome)
        {
            // Delegates with no added behavior, so argument checks are those of the wrapped
            // handler.
            return this.denyHandler.SetDenyResult(context, outcome);
        }
    }
}

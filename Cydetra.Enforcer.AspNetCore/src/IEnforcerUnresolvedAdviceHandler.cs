using Cydetra.Enforcer.PolicyModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cydetra.Enforcer.AspNetCore
{
    /// <summary>
    /// Provides a handler for Enforcer Advice - can deal with requests in the event that the supplied outcome was "Advice"
    /// and that there is unresolved advice.
    /// 
    /// Note that although this is the interface mentioned as the "DefaultAdviceHandler" in the DI configuration, it has no bearing
    /// on <see cref="ITypedEnforcerDenyHandler"/> and unresolved advice options - This deny handler is specifically for the
    /// case where <b>no typed handler has been supplied</b>
    /// </summary>
    public interface IEnforcerUnresolvedAdviceHandler
    {
        /// <summary>
        /// Handle unresolved advice
        /// </summary>
        /// <param name="outcome">The decision result of the Enforcer policy evaluation</param>
        /// <param name="unresolvedAdvice">The unresolved advice - may be null for a Deny response</param>
        /// <returns></returns>
        Task HandleAdvice(PolicyOutcome outcome, IEnumerable<PolicyEvaluationAction> unresolvedAdvice);
    }
}

using Cydetra.Enforcer.PIP;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cydetra.Enforcer.PEP
{
    /// <summary>
    /// Asks the policy decision point whether a request is permitted
    /// </summary>
    public interface IPolicyEnforcementPoint
    {
        /// <summary>
        /// Evaluates the request described by <paramref name="requestAttributes"/>
        /// </summary>
        Task<PolicyEvaluationOutcome> Evaluate(IAttributeValueProvider requestAttributes);

        /// <summary>
        /// Evaluates the request, offering the decision's obligations and advice to <paramref name="outcomeActionHandlers"/>
        /// </summary>
        Task<PolicyEvaluationOutcome> Evaluate(IAttributeValueProvider requestAttributes, IEnumerable<OutcomeActionHandler> outcomeActionHandlers, CancellationToken ct);
    }
}

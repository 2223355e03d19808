using Cydetra.Enforcer.PIP;
using Cydetra.Enforcer.PolicyModels;
using Cydetra.Enforcer.Services.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cydetra.Enforcer.PDP
{
    /// <summary>
    /// Decides a request from its policies, reading the attributes it needs through the resolver
    /// </summary>
    public interface IPolicyDecisionPoint
    {
        /// <summary>
        /// Loads and compiles the policies now rather than at the first request
        /// </summary>
        Task PreLoadPolicies();

        Task<PolicyDecision> Evaluate(IAttributeResolver attributeResolver, IEnforcerLogger evaluationLogger, CancellationToken ct);
    }

    /// <summary>
    /// A decision with the obligations and advice of the rule that made it
    /// </summary>
    public class PolicyDecision
    {
        public PolicyDecision(PolicyOutcome outcome, IEnumerable<PolicyEvaluationAction> obligations, IEnumerable<PolicyEvaluationAction> advice)
        {
            Outcome = outcome;
            Obligations = (obligations ?? Enumerable.Empty<PolicyEvaluationAction>()).ToList().AsReadOnly();
            Advice = (advice ?? Enumerable.Empty<PolicyEvaluationAction>()).ToList().AsReadOnly();
        }

        public PolicyOutcome Outcome { get; }
        public IReadOnlyList<PolicyEvaluationAction> Obligations { get; }
        public IReadOnlyList<PolicyEvaluationAction> Advice { get; }
    }
}
